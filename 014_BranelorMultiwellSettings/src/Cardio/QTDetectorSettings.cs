/*
 * Configures one QT detector instrument. It has an input segment stream labelled "Average" and an
 * output timestamp stream whose SourceStream is set to the input stream's Guid. It also holds
 * QTDetectorAlgorithmSettings entries that the base class keeps by ID. The constructor, Copy and
 * the two setters each restore that stream link. Copy and Read switch Notify off while they
 * rebuild the object and raise SignalReset at the end.
 */
using System;
using System.Xml;
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.Settings.Cardio
{
	public class QTDetectorSettings : BaseInstrumentSettings<QTDetectorAlgorithmSettings>
    {
        public InfoStreamSegment InputSegmentStream { get; private set; }
        public InfoStreamTimeStamp OutputTimeStampStream { get; private set; }

        public bool DistributedAnalysis { get; set; }

		public QTDetectorSettings() : base(enAnalysisInstrument.QTDetector)
		{
			this.InputSegmentStream = new InfoStreamSegment();
			this.InputSegmentStream.DataSubType = enSegmentSubType.ASIC2_ASIC3_ElAvg;
			this.InputSegmentStream.Label = "Average";
			this.InputSegmentStream.SourceStream = Guid.Empty;
			// Each instance gets new Guids; the output stream's SourceStream is then tied to this
			// input Guid.
			this.InputSegmentStream.Stream = Guid.NewGuid();
			this.InputSegmentStream.StreamType = enStreamType.SegmentStream;

			this.OutputTimeStampStream = new InfoStreamTimeStamp();
			this.OutputTimeStampStream.Label = "T timestamps";
			this.OutputTimeStampStream.SourceStream = this.InputSegmentStream.Stream;
			this.OutputTimeStampStream.Stream = Guid.NewGuid();
			this.OutputTimeStampStream.StreamType = enStreamType.AreaOfInterest;

            this.Plate = new InfoPlate();
            this.Plate.Initialize(InfoPlate.enPlateLayout.Undefined);

            DistributedAnalysis = false;
		}

		public void Copy(QTDetectorSettings source)
		{
			this.Notify = false;
			// The input stream object is taken from source by reference, while source's output
			// stream is passed to this instance's own output object through its Copy and then
			// linked to the input Guid again.
			this.InputSegmentStream = source.InputSegmentStream;
			this.SetInputSegmentStream(this.InputSegmentStream);
			this.OutputTimeStampStream.Copy(source.OutputTimeStampStream);
			this.SetOutputTimeStampStream(this.OutputTimeStampStream);
			base.Copy(source);
			this.Notify = true;
			// Notify has just been set to true, so every Copy raises SignalReset.
			if (this.Notify)
			{
				this.SignalReset();
			}
        }

        private const int writeVersion = 1;
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            this.WriteSettings(writer);

            writer.WriteEndElement();
        }
        private const string name = "QTDetectorSettings";

        public override void Read(XmlReader reader)
        {
            this.Notify = false;

            // The first node read must be the QTDetectorSettings element; any other name throws
            // FieldAccessException, and a missing Version attribute makes int.Parse throw.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                this.Version = int.Parse(reader.GetAttribute("Version"));
            }
            else
                throw new FieldAccessException("Cannot read QTDetector settings from settings file.");

            while (reader.Read())
            {
                // Loops until this element's end tag. Only non-empty elements are examined, so an
                // empty AlgorithmSettings element leaves the existing algorithm settings in place.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.Name)
                    {
                        case "AlgorithmSettings":
                            // Existing algorithm settings are discarded, then Count entries are
                            // read. Each entry is built with tick 1 and conversion factor 0,
                            // values Write never stores, and is added under the ID it read.
                            this.ClearSettings();

                            var count = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < count; i++)
                            {
                                var algoSettings = new QTDetectorAlgorithmSettings(-1,1,0);
                                algoSettings.Read(reader);
                                this.Add(algoSettings.ID, algoSettings);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            this.SignalReset();

            this.Notify = true;
        }

        /// <summary>
        /// Both setters keep OutputTimeStampStream.SourceStream equal to the input stream's Guid.
        /// </summary>
        public void SetInputSegmentStream(InfoStreamSegment stream)
        {
            this.InputSegmentStream = stream;

            this.OutputTimeStampStream.SourceStream = stream.Stream;
        }

        public void SetOutputTimeStampStream(InfoStreamTimeStamp stream)
        {
            this.OutputTimeStampStream = stream;

            this.OutputTimeStampStream.SourceStream = this.InputSegmentStream.Stream;
        }
	}
}
