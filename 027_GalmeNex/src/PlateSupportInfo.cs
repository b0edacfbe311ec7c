/*
 * Holds a setup's Incub8 adapter kind and plate type; a new instance starts at Unknow and -1 until
 * something assigns them.
 */
namespace GalmeNex
{
    public class PlateSupportInfo
    {
        public PlateSupportInfo.enIncub8Adapter Incub8Adapter { get; set; }

        public int PlateType { get; set; }

        public PlateSupportInfo()
        {
            Incub8Adapter = PlateSupportInfo.enIncub8Adapter.Unknow;
            PlateType = -1;
        }

        public enum enIncub8Adapter
        {
            Unknow,
            Incub8Native,
            Incub8WithMultiwellAdapter,
            NoIncub8
        }
    }
}
