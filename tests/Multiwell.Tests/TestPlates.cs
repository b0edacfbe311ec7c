using GalmeNex;
using System;
using System.IO;

namespace Multiwell.Tests
{
    /// <summary>
    /// Small plate layouts, written where InfoPlate reads them (PlateLayouts under the working directory) and
    /// loaded once: InfoPlate keeps a layout once read, so a layout must be written the same way by every test.
    /// </summary>
    internal static class TestPlates
    {
        /// <summary>
        /// Wells A1 and B1 of electrodes 11 (recording) and 12 (recording and stimulation): channels 1 and 2 lie
        /// in well 0, channels 0 and 3 in well 1.
        /// </summary>
        public static InfoPlate TwoWells() => Load(InfoPlate.enPlateLayout.Plate_Linear,
            Channel(0, 1, 12) + Channel(1, 0, 11) + Channel(2, 0, 12) + Channel(3, 1, 11), "RecordingStimulation", Array(0, "A1") + Array(1, "B1"), 2);

        /// <summary>
        /// One well (A1) whose recording electrodes 11 and 12 carry channels 0 and 1.
        /// </summary>
        public static InfoPlate OneWell() => Load(InfoPlate.enPlateLayout.Plate_ICB8_Linear,
            Channel(0, 0, 11) + Channel(1, 0, 12), "Recording", Array(0, "A1"), 1);

        private static string Channel(int id, int well, int el) => $"<Channel><ID>{id}</ID><ArrayIndex>{well}</ArrayIndex><ElectrodeID>{el}</ElectrodeID></Channel>";

        private static string Electrode(int id, int col, string type) => $"<Electrode><ID>{id}</ID><Name>E{id}</Name><DisplayGridColumn>{col}</DisplayGridColumn><DisplayGridRow>0</DisplayGridRow><PosX>{col * 100}</PosX><PosY>0</PosY><Diameter>30</Diameter><ElectrodeType>{type}</ElectrodeType></Electrode>";

        private static string Array(int id, string name) => $"<Array><ArrayIndex>{id}</ArrayIndex><ArrayGridColumn>{id}</ArrayGridColumn><ArrayGridRow>0</ArrayGridRow><ArrayName>{name}</ArrayName></Array>";

        private static InfoPlate Load(InfoPlate.enPlateLayout layout, string channels, string typeOf12, string arrays, int wells)
        {
            string dir = Path.Combine(Environment.CurrentDirectory, "PlateLayouts") + Path.DirectorySeparatorChar;
            string routing = dir + "Routing_" + layout + ".xml", electrodes = dir + layout + ".xml";
            Directory.CreateDirectory(dir);
            File.WriteAllText(routing, "<BranelorMeaChannelRouting><Channels>" + channels + "</Channels></BranelorMeaChannelRouting>");
            File.WriteAllText(electrodes, "<BranelorMeaLayout><ElectrodeLayout><DisplayGridColumns>2</DisplayGridColumns><DisplayGridRows>1</DisplayGridRows><Electrodes>"
                + Electrode(11, 0, "Recording") + Electrode(12, 1, typeOf12) + "</Electrodes></ElectrodeLayout><Multiwell><NumberOfArrays>" + wells
                + "</NumberOfArrays><ArrayGridRows>1</ArrayGridRows><ArrayGridColumns>" + wells + "</ArrayGridColumns><ElectrodeArrays>" + arrays
                + "</ElectrodeArrays></Multiwell></BranelorMeaLayout>");
            try
            {
                return new InfoPlate(layout);
            }
            finally
            {
                File.Delete(routing);
                File.Delete(electrodes);
            }
        }
    }
}
