/*
 * Loads the two-well test plate and checks the plate's routing from channel to well and electrode.
 * It then checks the channels that DataSourceSettings derives from that plate. The second test
 * reads a digital-out settings file that names a single source and checks that the other sources
 * are still present.
 */
using GalmeNex;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Multiwell.Tests
{
    public class GalmeNexTests
    {
        [Fact]
        public void PlateLayoutRoutesEachChannelToItsWellAndElectrode()
        {
            var plate = TestPlates.TwoWells();

            Assert.Equal(2, plate.WellCount);
            // Channel 0 is routed to electrode 12 in well 1.
            Assert.Equal(12, plate.GetElectrode(0).ID);
            Assert.Equal(1, plate.GetElectrode(0).WellID);
            // Channel 2 lies in well 0, labelled A1.
            Assert.Equal("A1", plate.GetWell(2).Label);
            Assert.Equal("B1", plate.GetWell(1, 0).Label);
            // In well 1, electrode 11 carries channel 3.
            Assert.Equal(3, plate.GetElectrode(1, 11).ChannelID);
            // Electrode 12 is the only stimulation electrode, and in well 1 it carries channel 0.
            Assert.Equal(0, plate.Wells[1].StimulationElectrodes.Single().ChannelID);

            // The data source makes one channel per recording electrode, grouped by its well.
            var settings = new DataSourceSettings();
            settings.Initialize(plate);
            Assert.Equal(new[] { 0, 1, 2, 3 }, settings.OutputStreamElectrodeData.Entities.GetIDs());
            // Channel 3 is grouped under its well, 1.
            Assert.Equal(1, settings.AvailableElectrodeDataChannels.Entities.GetItem(3).GroupID);
        }

        // A settings file saved before a digital out source existed still gives that source,
        // disabled, next to the stored ones.
        [Fact]
        public void DigitalOutSettingsFromAnOlderFileKeepEverySource()
        {
            var settings = new DigitalOutSettings();
            // A version 1 file that lists the Experiment source only, on bit 3.
            string xml = "<DigitalOutSettings Version=\"1\"><DigitalOutInfos Count=\"1\"><DigitalOutInfo><Source>Experiment</Source><Enabled>True</Enabled><Bit>3</Bit></DigitalOutInfo></DigitalOutInfos></DigitalOutSettings>";
            using (var reader = XmlReader.Create(new StringReader(xml)))
                settings.Read(reader);

            Assert.Equal(3, settings.DigitalOutInfos[enDigitalOutSource.Experiment].Bit);
            // StimulationPulse is absent from the XML, yet it is present in the dictionary and
            // disabled.
            Assert.False(settings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Enabled);
        }
    }
}
