/*
 * Groups the five neuro analyzer setting blocks (spike detector, spike analyzer, channel
 * selection, burst detector, network burst detector) into one object that can be copied, compared,
 * tagged with an experiment Guid and stored as XML. Write emits a NeuroAnalyzerSettings element
 * stamped with version 3 that holds the blocks in a fixed order. Read expects that same order and
 * uses the stored version to skip blocks older files lack. After reading, it rebuilds network
 * burst settings for the plate layout and derives a delay value from the burst settings.
 */
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.Xml;
using static GalmeNex.InfoPlate;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class NeuroAnalyzerSettings : Branelor.InstrumentBase.Settings
    {
        public readonly string Name = "NeuroAnalyzerSettings";
        private const int writeVersion = 3;

        public SpikeDetectorSettings SpikeDetectorSettings { get; set; }
        public SpikeAnalyzerSettings SpikeAnalyzerSettings { get; set; }
        public ChannelSelectionSettings ChannelSelectionSettings { get; set; }
        public BurstDetectorSettings BurstDetectorSettings { get; set; }
        public NetworkBurstDetectorSettings NetworkBurstDetectorSettings { get; set; }
        public bool IsAnalyzer { get; }

        /// <summary>
        /// The isAnalyzer flag is stored and also passed to the channel selection algorithm factory
        /// together with the Neuro application.
        /// </summary>
        public NeuroAnalyzerSettings(bool isAnalyzer)
        {
            IsAnalyzer = isAnalyzer;
            SpikeDetectorSettings = new SpikeDetectorSettings();
            SpikeAnalyzerSettings = new SpikeAnalyzerSettings();
            var channelSelectionAlgorithmSettingsFactory = new ChannelSelectionAlgorithmSettingsFactory(MultiwellSettings.enApplication.Neuro, isAnalyzer);
            ChannelSelectionSettings = new ChannelSelectionSettings(channelSelectionAlgorithmSettingsFactory);
            BurstDetectorSettings = new BurstDetectorSettings();
            NetworkBurstDetectorSettings = new NetworkBurstDetectorSettings();
        }

        /// <summary>
        /// Copies block by block into the existing sub-objects, so this instance keeps its own
        /// block objects.
        /// </summary>
        public void Copy(NeuroAnalyzerSettings source)
        {
            SpikeDetectorSettings.Copy(source.SpikeDetectorSettings);
            SpikeAnalyzerSettings.Copy(source.SpikeAnalyzerSettings);
            ChannelSelectionSettings.Copy(source.ChannelSelectionSettings);
            BurstDetectorSettings.Copy(source.BurstDetectorSettings);
            NetworkBurstDetectorSettings.Copy(source.NetworkBurstDetectorSettings);
        }

        /// <summary>
        /// The block order written here is the order Read consumes, so both methods must change
        /// together.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            SpikeDetectorSettings.Write(writer);
            SpikeAnalyzerSettings.Write(writer);
            ChannelSelectionSettings.Write(writer);
            BurstDetectorSettings.Write(writer);
            NetworkBurstDetectorSettings.Write(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read advances one node, and IsStartElement moves to content; its result is ignored and
        /// only the element name is checked.
        /// </summary>
        public void Read(XmlReader reader, enPlateLayout layout)
        {
            reader.Read();
            reader.IsStartElement();
            int version;
            if (Name != reader.Name)
            {
                throw new FieldAccessException("Cannot read Analyzer settings from settings file.");
            }
            else
            {
                // int.Parse throws if the Version attribute is missing or not numeric.
                version = int.Parse(reader.GetAttribute("Version"));
            }

            SpikeDetectorSettings.Read(reader);

            SpikeAnalyzerSettings.Read(reader);

            // Version 1 files hold only the two spike blocks, so channel selection and burst
            // settings keep their current values.
            if (version > 1)
            {
                ChannelSelectionSettings.Read(reader);
                BurstDetectorSettings.Read(reader);
            }

            // Runs for every version, then skips forward to this element's end tag so the reader
            // is left past the whole NeuroAnalyzerSettings element.
            ReadNetworkBurstDetectorSettings(reader, layout, version);
            while (reader.Read())
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
                    break;
        }

        /// <summary>
        /// Rebuilds network burst settings from scratch. The plate is reinitialized only when its
        /// layout differs from the requested one. Then one entry is created per well present in the
        /// spike detector settings, capped at that well's recording electrode count.
        /// </summary>
        private void ReadNetworkBurstDetectorSettings(XmlReader reader, enPlateLayout layout, int version)
        {
            if (NetworkBurstDetectorSettings.Plate.PlateLayout != layout)
            {
                NetworkBurstDetectorSettings.Plate.Initialize(layout);
            }
            NetworkBurstDetectorSettings.ClearSettings();
            foreach (KeyValuePair<WellIdentifier, SpikeDetectorAlgorithmSettings> item in SpikeDetectorSettings.AlgorithmSettings.Get())
            {
                var numberOfElectrodes = NetworkBurstDetectorSettings.Plate.Wells[item.Key.ID].RecordingElectrodes.Count;
                NetworkBurstDetectorSettings.Add(item.Key, new NetworkBurstDetectorAlgorithmSettings(item.Key.ID));
                NetworkBurstDetectorSettings.AlgorithmSettings[item.Key].SetMaxNumberChannels(numberOfElectrodes);
            }
            // Before version 3 nothing was stored for this block, so the freshly created defaults
            // remain.
            if (version > 2)
            {
                NetworkBurstDetectorSettings.Read(reader);
            }
            // Runs after any XML read, so for wells that also have burst settings the computed
            // delay overrides whatever was loaded.
            foreach (KeyValuePair<WellIdentifier, SpikeDetectorAlgorithmSettings> item in SpikeDetectorSettings.AlgorithmSettings.Get())
            {
                if (BurstDetectorSettings.AlgorithmSettings.Get().ContainsKey(item.Key))
                {
                    NetworkBurstDetectorSettings.AlgorithmSettings[item.Key].MaxSpikeBurstDecisionDelay = NetworkBurstDetectorAlgorithmSettings.GetMaxSpikeBurstDecisionDelay(BurstDetectorSettings.AlgorithmSettings[item.Key]);
                }
            }
        }

        public void SetExperimentGuid(Guid experimentGuid)
        {
            SpikeDetectorSettings.SetExperimentGuid(experimentGuid);
            SpikeAnalyzerSettings.SetExperimentGuid(experimentGuid);
            ChannelSelectionSettings.SetExperimentGuid(experimentGuid);
            BurstDetectorSettings.SetExperimentGuid(experimentGuid);
            NetworkBurstDetectorSettings.SetExperimentGuid(experimentGuid);
        }

        /// <summary>
        /// Compares the five blocks in turn and stops at the first mismatch; other must not be
        /// null.
        /// </summary>
        public bool Equals(NeuroAnalyzerSettings other)
        {
            return SpikeDetectorSettings.Equals(other.SpikeDetectorSettings)
                && SpikeAnalyzerSettings.Equals(other.SpikeAnalyzerSettings)
                && ChannelSelectionSettings.Equals(other.ChannelSelectionSettings)
                && BurstDetectorSettings.Equals(other.BurstDetectorSettings)
                && NetworkBurstDetectorSettings.Equals(other.NetworkBurstDetectorSettings);
        }
    }
}
