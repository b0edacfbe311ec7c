/*
 * Adds two parameters on top of the base channel-selection settings: a selection duration and a
 * selection mode of Rate or Amplitude. Write emits them after the inherited ID inside a versioned
 * element. The element is named ChannelSelectionAlgorithmSettings rather than after the class, and
 * GetName returns that same name.
 */
using System;
using System.Xml;
using Branelor.Tools;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using Branelor.DataStream;
using Branelor.NeuroTools;


namespace Branelor.Multiwell.Settings.Neuro
{
	public class NeuroOnlineChannelSelectionAlgorithmSettings : BaseChannelSelectionAlgorithmSettings
	{
		public enum enSelectionMode
		{
			Rate,
			Amplitude
		}

		/// <summary>
		/// The duration defaults to 10 s and uses Tools.Convert.Time for both its default and its
		/// write and read delegates.
		/// </summary>
		AlgorithmParameter<long> paramSelectionDuration = null;
		/// <summary>
		/// Serialised through EnumWriter and EnumReader; defaults to Rate.
		/// </summary>
		AlgorithmEnumParameter<enSelectionMode> paramSelectionMode = null;

		public long SelectionDuration
		{
			get { return paramSelectionDuration.Value; }
			set { ChangeParameter(paramSelectionDuration, value); }
		}
		public enSelectionMode SelectionMode
		{
			get { return paramSelectionMode.Value; }
			set { ChangeParameter(paramSelectionMode, value); }
		}


		/// <summary>
		/// InitializeParameters must run before either property is used, because until then the
		/// parameter fields are null.
		/// </summary>
		public NeuroOnlineChannelSelectionAlgorithmSettings(int id)
			: base(id)
		{
			InitializeParameters();
		}

		#region Constructing
		void InitializeParameters()
		{
			paramSelectionDuration = new AlgorithmParameter<long>(@"SelectionDuration", Tools.Convert.Time(@"10 s"),
				new AlgorithmParameter<long>.DelegateWrite(Tools.Convert.Time), new AlgorithmParameter<long>.DelegateRead(Tools.Convert.Time));
			AddParameter(paramSelectionDuration);
			paramSelectionMode = new AlgorithmEnumParameter<enSelectionMode>(@"SelectionMode", enSelectionMode.Rate, EnumWriter, EnumReader<enSelectionMode>);
			AddParameter(paramSelectionMode);
		}
		#endregion

		#region Write / Read / Copy
		private const int writeVersion = 1;
		private const string name = @"ChannelSelectionAlgorithmSettings";

		/// <summary>
		/// The inherited ID is written first, then the duration and the mode.
		/// </summary>
		public override void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);

			writer.WriteAttributeString(@"Version", writeVersion.ToString());

			WriteParameter(paramID, writer);
			WriteParameter(paramSelectionDuration, writer);
			WriteParameter(paramSelectionMode, writer);

			writer.WriteEndElement();
		}
		#endregion

		protected override string GetName()
			{ return name; }
	}
}
