/*
 * Lists the channel routing layouts an experiment can be tagged with for channel mapping. Values
 * run without gaps from 0 to 14, and Custom sits apart at 1000.
 */
namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Experiment identification of channel routing. Used for channel mapping.
    /// </summary>
    public enum enChannelRouting
    {
        Undefined = 0,
        /// <summary>
        /// Standard and the next three members take the implicit values 1 to 4, which join the
        /// explicit numbering that starts at 5.
        /// </summary>
        Standard,
        Routing_6Well_60MEA,
        Routing_6Well_256MEA,
        Routing_9Well_256MEA,
        Routing_EcoFlexMEA_6x6_300_50_x2 = 5,
        Routing_FlexMEA_6x6_300_30_x2 = 6,
        Merge128 = 7,
        Merge256 = 8,
        Routing_6Well_256MEA_MEA2100_v2 = 9,
        Routing_9Well_256MEA_MEA2100_v2 = 10,
        Routing_EcoFlexMEA_2x10plus4_x2 = 11,
        Routing_6Well_256MEA_MEA2100_v3_6w = 12,
        Routing_9Well_256MEA_MEA2100_v3_6w = 13,
        Routing_6well_120MEA_200_30 = 14,

        Custom = 1000
    }
}
