using GalmeNex;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Multiwell.Tests
{
    public class GalmeNexTests
    {
        [Fact]
        public void PlateLayoutRoutesEachChannelToItsWellAndElectrode()
        {
            // The files sit where InfoPlate.Initialize looks for them: PlateLayouts under the working directory.
            string dir = Path.Combine(Environment.CurrentDirectory, "PlateLayouts") + Path.DirectorySeparatorChar;
            string layout = InfoPlate.enPlateLayout.Plate_Linear.ToString();
            string ch(int id, int well, int el) => $"<Channel><ID>{id}</ID><ArrayIndex>{well}</ArrayIndex><ElectrodeID>{el}</ElectrodeID></Channel>";
            string el(int id, int col, string type) => $"<Electrode><ID>{id}</ID><Name>E{id}</Name><DisplayGridColumn>{col}</DisplayGridColumn><DisplayGridRow>0</DisplayGridRow><PosX>{col * 100}</PosX><PosY>0</PosY><Diameter>30</Diameter><ElectrodeType>{type}</ElectrodeType></Electrode>";
            string arr(int id, string name) => $"<Array><ArrayIndex>{id}</ArrayIndex><ArrayGridColumn>{id}</ArrayGridColumn><ArrayGridRow>0</ArrayGridRow><ArrayName>{name}</ArrayName></Array>";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "Routing_" + layout + ".xml", "<BranelorMeaChannelRouting><Channels>" + ch(0, 1, 12) + ch(1, 0, 11) + ch(2, 0, 12) + ch(3, 1, 11) + "</Channels></BranelorMeaChannelRouting>");
            File.WriteAllText(dir + layout + ".xml", "<BranelorMeaLayout><ElectrodeLayout><DisplayGridColumns>2</DisplayGridColumns><DisplayGridRows>1</DisplayGridRows><Electrodes>"
                + el(11, 0, "Recording") + el(12, 1, "RecordingStimulation") + "</Electrodes></ElectrodeLayout><Multiwell><NumberOfArrays>2</NumberOfArrays><ArrayGridRows>1</ArrayGridRows><ArrayGridColumns>2</ArrayGridColumns><ElectrodeArrays>"
                + arr(0, "A1") + arr(1, "B1") + "</ElectrodeArrays></Multiwell></BranelorMeaLayout>");
            try
            {
                var plate = new InfoPlate(InfoPlate.enPlateLayout.Plate_Linear);

                Assert.Equal(2, plate.WellCount);
                Assert.Equal(12, plate.GetElectrode(0).ID);
                Assert.Equal(1, plate.GetElectrode(0).WellID);
                Assert.Equal("A1", plate.GetWell(2).Label);
                Assert.Equal("B1", plate.GetWell(1, 0).Label);
                Assert.Equal(3, plate.GetElectrode(1, 11).ChannelID);
                Assert.Equal(0, plate.Wells[1].StimulationElectrodes.Single().ChannelID);

                // The data source makes one channel per recording electrode, grouped by its well.
                var settings = new DataSourceSettings();
                settings.Initialize(plate);
                Assert.Equal(new[] { 0, 1, 2, 3 }, settings.OutputStreamElectrodeData.Entities.GetIDs());
                Assert.Equal(1, settings.AvailableElectrodeDataChannels.Entities.GetItem(3).GroupID);
            }
            finally
            {
                File.Delete(dir + "Routing_" + layout + ".xml");
                File.Delete(dir + layout + ".xml");
            }
        }
    }
}
