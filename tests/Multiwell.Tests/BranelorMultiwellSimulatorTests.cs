using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using Branelor.Multiwell.Simulator;
using GalmeNex;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellSimulatorTests
    {
        [Fact]
        public void StartedDataSourceSendsConsecutiveChunksForEveryElectrodeOfTheInsertedPlate()
        {
            var xpress = new FakeXpress();
            var settings = new DataSourceSettings { SerialNumber = "12345", SelectedDataSource = DataSourceSettings.enDataSource.MultiwellMEA };
            xpress.AddAvailableMultiwellHeadstage(new FakeHeadstageState(settings, true, InfoPlate.enPlateLayout.Plate_24W700_100FMC, 24));
            // Connecting inserts the headstage's plate, which gives the data source its electrodes.
            xpress.Connect(new InfoHeadstage("12345"), false);
            var electrodes = xpress.DataSource.Settings.OutputStreamElectrodeData.Entities.GetIDs();

            var packets = new List<RawDataPacket<int>>();
            xpress.DataSource.EvtElectrodeData += (s, e) => { lock (packets) packets.Add(e.DataPacket); };
            xpress.DataSource.Start();
            var watch = Stopwatch.StartNew();
            while (packets.Count < 3 && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(50);
            xpress.DataSource.Stop();

            Assert.NotEmpty(electrodes);
            Assert.True(packets.Count >= 3);
            lock (packets)
            {
                // 100 ms a packet, each starting where the last one ended, one chunk of 100 ms / tick samples per electrode.
                Assert.Equal(new long[] { 0, 100_000, 200_000 }, packets.Take(3).Select(p => p.From));
                Assert.All(packets, p => Assert.Equal(p.From + 100_000, p.To));
                Assert.All(packets, p => Assert.Equal(electrodes, p.Data.Keys.OrderBy(k => k)));
                Assert.All(packets.SelectMany(p => p.Data.Values), c => Assert.Equal(100_000 / xpress.DataSource.Settings.Tick, c.Data.Length));
            }
        }
    }
}
