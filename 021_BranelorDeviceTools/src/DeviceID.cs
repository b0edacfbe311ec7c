/*
 * Names the adapter and headstage kinds a device can report, and maps the headstage ids of
 * incubator (SCU) USB devices onto EnHeadstageId.
 */
namespace Branelor.DeviceTools
{
    /// <summary>
    /// Names what is attached to a device: the MEA adapter and the headstage.
    /// </summary>
    public class DeviceID
    {
        public enum EnAdapterType
        {
            NotApplicable,
            None,
            MEA60,
            MEA2x60,
            MEA120,
            Multiwell96,
            MEA252,
            MEA_2_252_2,
            MEA_2_252_2_6Well,
            MEA_2_252_2_9Well,
            MEA_2_252_2_Test,
            Ci4600Intan,
            TBSI5,
            TBSI16,
            TBSI32,
            TBSI64,
            TBSI128,
            TBSI256,
            Unknown
        }

        public enum EnHeadstageId
        {
            /// <summary>
            /// As the first member, this is the enum's default value, and FromHeadstageID falls
            /// back to it.
            /// </summary>
            DeviceNotConnected,
            ME2100IncubationHS,
            MultiwellIncubationHS
        }

        /// <summary>
        /// The headstage an SCU (incubator) device reports.
        /// </summary>
        public static EnHeadstageId FromHeadstageID(Branelor.Usb.SCU_HeadstageIdEnumNet headstageId)
        {
            // Only the two listed SCU ids map to a headstage; every other value, including ones
            // added to the USB enum later, yields DeviceNotConnected.
            switch (headstageId)
            {
                case Branelor.Usb.SCU_HeadstageIdEnumNet.SCU_ME2100_INCUBATION_HS:
                    return EnHeadstageId.ME2100IncubationHS;
                case Branelor.Usb.SCU_HeadstageIdEnumNet.SCU_MULTIWELL_INCUBATION_HS:
                    return EnHeadstageId.MultiwellIncubationHS;
                default:
                    return EnHeadstageId.DeviceNotConnected;
            }
        }
    }
}
