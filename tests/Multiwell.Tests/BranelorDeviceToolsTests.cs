/*
 * Round-trips a device configuration through its XML string and checks that the adapter, the
 * channel counts and LockMaskStg come back.
 */
using Branelor.DeviceTools;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorDeviceToolsTests
    {
        [Fact]
        public void DeviceConfigSavedAsXmlReadsBackWithItsLockMasks()
        {
            var config = new PropertyDeviceConfig { AdapterType = DeviceID.EnAdapterType.MEA_2_252_2, VirtualDevice = 2, HeadstageConnectorIndex = 3, ChannelCountHS1 = 256, ChannelCountIF = 8 };
            var restored = new PropertyDeviceConfig();
            restored.FromXmlString(config.GetXmlString());
            Assert.Equal(DeviceID.EnAdapterType.MEA_2_252_2, restored.AdapterType);
            Assert.Equal(new[] { 3, 256, 8 }, new[] { restored.HeadstageConnectorIndex, restored.ChannelCountHS1, restored.ChannelCountIF });
            Assert.Equal(0x40u, restored.LockMaskStg);
            // A configuration with no adapter set describes its adapter as N/A.
            Assert.Equal("N/A", new PropertyDeviceConfig().GetAdapterTypeString());
        }
    }
}
