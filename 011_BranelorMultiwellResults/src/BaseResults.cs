using System;

namespace Branelor.Multiwell.Results
{
    /// <summary>
    /// Represents a collection of results that need to be notified in case of alterations.
    /// </summary>
    public abstract class BaseResults
    {
        internal BaseResults()
        {
            // Notifications are on by default; turning Notify off suppresses both events until it
            // is set back to true.
            Notify = true;
        }

        /// <summary>
        /// Specifies whether changes in the collection must be notified or not.
        /// </summary>
        /// <value>True if events need to be fired, otherwise false.</value>
        public bool Notify { get; set; }

        /// <summary>
        /// Signals the results changed.
        /// </summary>
        /// <param name="evtArgs">Evt arguments.</param>
        protected virtual void SignalResultsChanged(ResultsChangedEventArgs evtArgs)
        {
            if (Notify)
            {
                EvtResultsChanged?.Invoke(this, evtArgs);
            }
        }

        /// <summary>
        /// Signals the results reset.
        /// </summary>
        protected virtual void SignalResultsReset()
        {
            if (Notify)
            {
                EvtResultsReset?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents an event that is fired in case of new values are added.
        /// </summary>
        public event EventHandler<ResultsChangedEventArgs> EvtResultsChanged;

        /// <summary>
        /// Represents an event that is fired in case of replacing or deleting of all previously existing results.
        /// </summary>
        public event EventHandler<EventArgs> EvtResultsReset;

        /// <summary>
        /// Encapsulates the arguments of the event that is fired in case of alterations of the results.
        /// </summary>
        public class ResultsChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Identifier of the channel the new results belong to.
            /// </summary>
            public int ChannelID { get; set; }

            /// <summary>
            /// Identifier of the segment the new results belong to.
            /// </summary>
            public int SegmentID { get; set; }

            /// <summary>
            /// Identifier of the well the new results belong to.
            /// </summary>
            public Utilities.WellIdentifier WellID { get; set; }

            /// <summary>
            /// Dose the new results belong to.
            /// </summary>
            public string Dose { get; set; }

            /// <summary>
            /// Compound the new results belong to.
            /// </summary>
            public int CompoundID { get; set; }

            /// <summary>
            /// Parameter that is changed.
            /// </summary>
            public enResultsInput Parameter { get; set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="address">Result address that changed.</param>
            public ResultsChangedEventArgs(SegmentResultAddress address)
            {
                // Addresses that are only segment addresses get InvalidChannelID, so listeners can
                // tell that no channel is meant.
                if (address is ChannelResultAddress)
                {
                    ChannelID = (address as ChannelResultAddress).ChannelID;
                }
                else
                {
                    // CompoundID and Parameter are not set by this constructor and keep their
                    // defaults until the caller assigns them.
                    ChannelID = ChannelResultAddress.InvalidChannelID;
                }
                SegmentID = address.SegmentID;
                WellID = address.WellID;
                Dose = address.Dose;
            }
        }

        /// <summary>
        /// Represents the event that is fired in case of new values are added.
        /// </summary>
        public class NewResultEventArgs : EventArgs
        {
            /// <summary>
            /// Identifier of the channel the new results belong to.
            /// </summary>
            public int ChannelID { get; }

            /// <summary>
            /// Identifier of the segment the new results belong to.
            /// </summary>
            public int SegmentID { get; set; }

            /// <summary>
            /// Identifier of the well the new results belong to.
            /// </summary>
            public Utilities.WellIdentifier WellID { get; }

            /// <summary>
            /// Result address.
            /// </summary>
            public SegmentResultAddress Address { get; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="resultAddress">Address.</param>
            public NewResultEventArgs(SegmentResultAddress resultAddress)
            {
                Address = resultAddress;
                WellID = resultAddress.WellID;
                // The same channel fallback as in ResultsChangedEventArgs, so both kinds of event
                // report a missing channel the same way.
                if (resultAddress is ChannelResultAddress)
                {
                    ChannelID = (resultAddress as ChannelResultAddress).ChannelID;
                }
                else
                {
                    ChannelID = ChannelResultAddress.InvalidChannelID;
                }

                SegmentID = resultAddress.SegmentID;
            }
        }
    }
}
