/*
 * Produces report trace plots from raw data files. Each experiment gets a ReportTraceTool set up
 * with its tick and conversion factor. MakeTraces first registers traces for every selected
 * channel of each well. It then reads every dose of every experiment in turn and feeds each
 * electrode data packet to the tool of the current experiment. The reader delivers its data
 * through events, and ReadDoseData blocks on a ManualResetEvent until the reader reports that it
 * has finished. Because of that, only one dose is read at a time, and the currentExperiment and
 * currentDoseIndex fields, which the data handler reads, stay fixed while that dose is being read.
 */
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings;
using System;
using Branelor.Multiwell.Report;
using System.Threading;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Results;
using Branelor.Tools;
using Branelor.DataStream;
using System.IO;
using Branelor.Multiwell.Settings.Cardio;

namespace Branelor.Multiwell.AnalyzerNodes
{
	public class ReportTraceManager : IDisposable
	{
		private readonly ResultsCompound results;
		private readonly AnalyzerSettingsCollection settings;

		/// <summary>
		/// Starts unsignalled; it is reset before each reader starts and set when that reader
		/// finishes.
		/// </summary>
		private readonly ManualResetEvent waitForReader = new ManualResetEvent(false);
		private RawDataDoseReaderInstrument reader;

		public Dictionary<ExperimentIdentifier, ReportTraceTool> ReportTraceTools { get; private set; }
		private ExperimentIdentifier currentExperiment;
		private int currentDoseIndex;
		private bool disposed;

		public ReportTraceManager(ResultsCompound results, AnalyzerSettingsCollection settings)
		{
			this.results = results;
			this.settings = settings;
			ReportTraceTools = new Dictionary<ExperimentIdentifier, ReportTraceTool>();
			foreach (ExperimentIdentifier exp in settings.Keys)
			{
				ReportTraceTools.Add(exp, new ReportTraceTool());
				ReportTraceTools[exp].SetTick(settings[exp].DataSourceSettings.Tick);
				ReportTraceTools[exp].SetConversionFactor(settings[exp].DataSourceSettings.ConversionFactor);
			}
		}

		/// <summary>
		/// Removes every tool; the next MakeTraces recreates them from the settings.
		/// </summary>
		public void Clear()
		{
			ReportTraceTools.Clear();
		}

		public void MakeTraces(CancellationToken token)
		{
			MakeTracePlots();
			foreach (ExperimentIdentifier exp in ReportTraceTools.Keys)
			{
				if (token.IsCancellationRequested)
					break;
				ReadExperimentData(exp, token);
			}
		}

		/// <summary>
		/// Recreates any tool that is missing, for example after Clear, then empties each tool and
		/// adds traces only for wells that have at least one selected channel, using the first
		/// compound's well series.
		/// </summary>
		private void MakeTracePlots()
		{
			foreach (ExperimentIdentifier exp in settings.Keys)
			{
				if (!ReportTraceTools.ContainsKey(exp))
				{
					ReportTraceTools.Add(exp, new ReportTraceTool());
					ReportTraceTools[exp].SetTick(settings[exp].DataSourceSettings.Tick);
					ReportTraceTools[exp].SetConversionFactor(settings[exp].DataSourceSettings.ConversionFactor);
				}
				ReportTraceTools[exp].Clear();

				foreach (WellIdentifier well in settings[exp].Wells)
				{
					if (results.SelectedChannels[well].Count > 0)
					{
						foreach (int ch in results.SelectedChannels[well])
						{
							ReportTraceTools[exp].AddTracesForChannel(well, ch, 140,140,4, settings[exp].ExperimentSettings.Compounds[0].WellSeries(well.ID));
						}
					}
				}
			}
		}


		private void ReadExperimentData(ExperimentIdentifier exp, CancellationToken token)
		{
			currentExperiment = exp;
			// The number of doses comes from the first compound only.
			int numDoses = settings[currentExperiment].ExperimentSettings.Compounds[0].GetDosePerWellCount();
			for (int doseIndex = 0; doseIndex < numDoses; doseIndex++)
			{
				if (token.IsCancellationRequested)
					break;
				ReadDoseData(exp, doseIndex, token);
			}
		}

		private void ReadDoseData(ExperimentIdentifier exp, int doseIndex, CancellationToken token)
		{
			string rawDataFileName = settings[exp].FileNameInfos.GetRawDataFileName(settings[exp].FileNameInfos.Doses[doseIndex]);

			// A dose whose raw data file does not exist is skipped without any notice, so its
			// traces get no data.
			if (!File.Exists(rawDataFileName))
				return;

			currentDoseIndex = doseIndex;
			var wells = settings[exp].Wells;
			var wellSubset = new HashSet<WellIdentifier>();
			var electrodeIDs = new List<int>();
			foreach (WellIdentifier well in wells)
			{
				if (results.SelectedChannels[well].Count > 0)
				{
					wellSubset.Add(well);
					// For a data source other than these two, the well is still added to
					// wellSubset but contributes no electrode IDs.
					if (settings[exp].RawDataSource == AnalyzerSettings.enDataSource.Multiwell)
					{
						//Read all channels selected
						electrodeIDs.AddRange(results.SelectedChannels[well]);
					}
					else if (settings[exp].RawDataSource == AnalyzerSettings.enDataSource.Cardio2D)
					{
						//We only need the First channel to make the trace
						int electrodeID = settings[exp].Plate.GetElectrode(results.SelectedChannels[well][0]).ID;
						electrodeIDs.Add(electrodeID);
					}
				}
			}

			// When no well has a selected channel, no reader is created for this dose.
			if (wellSubset.Count == 0)
				return;


			//Setup Reader
			if (reader != null)
			{
				reader.EvtElectrodeData -= OnElectrodeData;
				reader.EvtFinished -= OnReaderFinished;
			}

			//Make a new settings collection to modify setting for the raw data export - they should not influence the running analysis
			TimeSegmentAnalysisSettingsCollection resultAnalysisSettings = new TimeSegmentAnalysisSettingsCollection();
			resultAnalysisSettings.CloneFrom(settings);

			reader = new RawDataDoseReaderInstrument(settings[exp], doseIndex, wellSubset, resultAnalysisSettings);
			reader.EvtElectrodeData += OnElectrodeData;
			reader.EvtFinished += OnReaderFinished;

			
			// Resetting before Start keeps a signal left over from the previous dose from
			// releasing the wait early; WaitOne has no timeout, so this returns only after
			// EvtFinished is raised.
			waitForReader.Reset();
			reader.Start(Branelor.Tools.Convert.Time("10 s"), electrodeIDs, token);
			waitForReader.WaitOne();
		}

		private void OnReaderFinished(object sender, EventArgs e)
		{
			waitForReader.Set();
		}

		private void OnElectrodeData(object sender, RawDataDoseReaderInstrument.DataEventArgs e)
		{
			// Relies on the fields set before the reader started; they cannot change in the
			// meantime, because ReadDoseData is still waiting.
			ReportTraceTools[currentExperiment].Work(e.DataPacket, currentDoseIndex);
		}

		#region IDisposable Members
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Only the wait handle is disposed here.
					waitForReader.Dispose();
				}
				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
