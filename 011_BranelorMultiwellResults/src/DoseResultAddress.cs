namespace Branelor.Multiwell.Results
{
    /// <summary>
    /// Addresses form a chain, dose to well to segment to channel, and each level adds one key to
    /// the one above.
    /// </summary>
    public class DoseResultAddress
    {
        /// <summary>
        /// Gets or sets the dose.
        /// </summary>
        /// <value>
        /// The dose.
        /// </value>
        public string Dose { get; set; }

        /// <summary>
        /// Invalid dose
        /// </summary>
        public static string InvalidDose = "Invalid";

        /// <summary>
        /// Constructor
        /// </summary>
        public DoseResultAddress()
        {
            // A default address carries the InvalidDose marker instead of null.
            Dose = InvalidDose;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DoseResultAddress(string dose)
        {
            Dose = dose;
        }
    }

    public class WellResultAddress: DoseResultAddress
    {
        /// <summary>
        /// Gets or sets the well identifier.
        /// </summary>
        /// <value>
        /// The well identifier.
        /// </value>
        public Utilities.WellIdentifier WellID { get; set; }

        /// <summary>
        /// Invalid well identifier
        /// </summary>
        public static Utilities.WellIdentifier InvalidWellID 
            = new Utilities.WellIdentifier(System.Guid.Empty, int.MinValue);

        /// <summary>
        /// Constructor
        /// </summary>
        public WellResultAddress()
        {
            WellID = InvalidWellID;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public WellResultAddress(string dose, Utilities.WellIdentifier wellID) : base(dose)
        {
            WellID = wellID;
        }
    }

    public class SegmentResultAddress: WellResultAddress
    {
        /// <summary>
        /// Gets or sets the segment identifier.
        /// </summary>
        /// <value>
        /// The segment identifier.
        /// </value>
        public int SegmentID { get; set; }

        /// <summary>
        /// Invalid segment identifier
        /// </summary>
        public static int InvalidSegmentID = int.MinValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public SegmentResultAddress() : base()
        {
            SegmentID = InvalidSegmentID;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SegmentResultAddress(string dose, Utilities.WellIdentifier wellID, int segmentID) : base(dose, wellID)
        {
            SegmentID = segmentID;
        }
    }

    public class ChannelResultAddress : SegmentResultAddress
    {
        /// <summary>
        /// Gets or sets the channel identifier.
        /// </summary>
        /// <value>
        /// The channel identifier.
        /// </value>
        public int ChannelID { get; set; }

        /// <summary>
        /// Invalid channel identifier
        /// </summary>
        public static int InvalidChannelID = int.MinValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public ChannelResultAddress() : base()
        {
            ChannelID = InvalidChannelID;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ChannelResultAddress(string dose, Utilities.WellIdentifier wellID, int segmentID, int channelID) :
            base(dose, wellID, segmentID)
        {
            ChannelID = channelID;
        }
    }
}
