/*
 * Exposes one ExperimentDefinitionSettings object to data binding, reading and writing it through
 * pass-through properties. Before Populate supplies an object, the nullable enum properties read
 * null and the two flags read false. An enum setter writes only when it gets a value, an object is
 * held and the value differs from the stored one, and only then raises a change notification.
 * Populate replaces the object and notifies every property so bound controls re-read it.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.ViewModels
{
	class ExperimentDefinitionSettingsViewModel : ViewModelBase
	{
		#region Properties

		public ExperimentDefinitionSettings.enExperiment? Experiment
		{
			get
			{
				return settings?.Experiment;
			}
			set
			{
				// A null from the view is ignored rather than clearing the stored choice, and
				// re-sending the current value raises no notification.
				if (value.HasValue && settings != null && value != settings.Experiment)
				{
					settings.Experiment = value.Value;

					OnPropertyChanged(nameof(Experiment));
				}
			}
		}

		public ExperimentDefinitionSettings.enStimulation? Stimulation
		{
			get
			{
				return settings?.Stimulation;
			}
			set
			{
				if (value.HasValue && settings != null && value != settings.Stimulation)
				{
					settings.Stimulation = value.Value;

					OnPropertyChanged(nameof(Stimulation));
				}
			}
		}

		public ExperimentDefinitionSettings.enDosingProtocol? DosingProtocol
		{
			get
			{
				return settings?.DosingProtocol;
			}
			set
			{
				if (value.HasValue && settings != null && value != settings.DosingProtocol)
				{
					settings.DosingProtocol = value.Value;

					OnPropertyChanged(nameof(DosingProtocol));
				}
			}
		}

		public ExperimentDefinitionSettings.enPipetting? Pipetting
		{
			get
			{
				return settings?.Pipetting;
			}
			set
			{
				if (value.HasValue && settings != null && value != settings.Pipetting)
				{
					settings.Pipetting = value.Value;

					OnPropertyChanged(nameof(Pipetting));
				}
			}
		}

		public ExperimentDefinitionSettings.enRecording? Recording
		{
			get
			{
				return settings?.Recording;
			}
			set
			{
				if (value.HasValue && settings != null && value != settings.Recording)
				{
					settings.Recording = value.Value;

					OnPropertyChanged(nameof(Recording));
				}
			}
		}

		public ExperimentDefinitionSettings.enReporting? Reporting
		{
			get
			{
				return settings?.Reporting;
			}
			set
			{
				if (value.HasValue && settings != null && value != settings.Reporting)
				{
					settings.Reporting = value.Value;

					OnPropertyChanged(nameof(Reporting));
				}
			}
		}

		/// <summary>
		/// Typed by MultiwellSettings but stored on the same ExperimentDefinitionSettings object as
		/// the other choices.
		/// </summary>
		public MultiwellSettings.enApplication? Application
		{
			get
			{
				return settings?.Application;
			}
			set
			{
				if (value.HasValue && settings != null && value != settings.Application)
				{
					settings.Application = value.Value;

					OnPropertyChanged(nameof(Application));
				}
			}
		}

		/// <summary>
		/// The setter writes straight to settings, so Populate must have supplied an object first,
		/// and it raises no change notification.
		/// </summary>
		public bool LedStimulationAvailable
		{
			get
			{
				return settings?.LedStimulationAvailable ?? false;
			}
			set
			{
				settings.LedStimulationAvailable = value;
			}
		}

		public bool LiquidHandlerAvailable
		{
			get
			{
				return settings?.LiquidHandlerAvailable ?? false;
			}
			set
			{
				settings.LiquidHandlerAvailable = value;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Held by reference, so every edit made through these properties lands on the very object
		/// passed to Populate.
		/// </summary>
		private ExperimentDefinitionSettings settings;

		#endregion

		#region Public Methods
		
		/// <summary>
		/// A null argument is accepted and returns the getters to null and false.
		/// </summary>
		public void Populate(ExperimentDefinitionSettings settings)
		{
			this.settings = settings;

			OnPropertyChanged(nameof(Experiment));
			OnPropertyChanged(nameof(Stimulation));
			OnPropertyChanged(nameof(DosingProtocol));
			OnPropertyChanged(nameof(Pipetting));
			OnPropertyChanged(nameof(Recording));
			OnPropertyChanged(nameof(Reporting));
			OnPropertyChanged(nameof(Application));
			OnPropertyChanged(nameof(LedStimulationAvailable));
			OnPropertyChanged(nameof(LiquidHandlerAvailable));
		}

		#endregion

	}
}
