using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.Multiwell.Results
{

    /// <summary>
    /// Represents an abstract base class for results channels.
    /// </summary>
    public abstract class ResultsChannel : BaseResults
    {
        /// <summary>
        /// Copy given results to this instance.
        /// </summary>
        /// <param name="source">The results to copy.</param>
        protected abstract void CopyInternal(ResultsChannel source);

        /// <summary>
        /// Read results data from an xml streamed database.
        /// </summary>
        /// <param name="reader">The xml reader to read the data from.</param>
        /// <returns>The input identifiers of the parameters that need to be calculated.</returns>
        public abstract HashSet<enResultsInput> Read(XmlReader reader);

        /// <summary>
        /// Write the current results data to an xml stream.
        /// </summary>
        /// <param name="writer">The xml writer that contains the stream.</param>
        public abstract void Write(XmlWriter writer);

        /// <summary>
        /// Identification number of the results channel.
        /// </summary>
        /// <value>The identification number.</value>
        public int ID { get; protected set; }

        /// <summary>
        /// Contains the results of an electrode.
        /// </summary>
        public ResultsSegment ParentSegment { get; }

        private bool isActive;
        /// <summary>
        /// Specifies whether the results of this channel contain input data or not.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set 
            {
                // Only the write is locked; the events below are raised outside the lock.
                lock (syncLock)
                {
                    isActive = value;
                }
                // Fires on every assignment, even when the value does not change.
                EvtActiveChannelChanged?.Invoke(this, new ActiveChannelsEventArgs(GetResultAddress(), value));
                SignalParameterChanged(enResultsInput.ActiveChannels);
            }
        }

        /// <summary>
        /// Marks the results as selected.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets the address of the results channel including segment, well, dose.
        /// </summary>
        public ChannelResultAddress GetResultAddress()
        {
            // Built again on each call from the parent chain, so it follows any later change to
            // the segment, well or dose IDs.
            return new ChannelResultAddress()
            {
                ChannelID = ID,
                SegmentID = ParentSegment.ID,
                WellID = ParentSegment.ParentWell.ID,
                Dose = ParentSegment.ParentWell.ParentDose.Dose
            };
        }

        /// <summary>
        /// Represents an event that is fired when the channel is getting activated or not.
        /// </summary>
        public event EventHandler<ActiveChannelsEventArgs> EvtActiveChannelChanged;

        /// <summary>
        /// Encapsulates the signature of the active channel changed event.
        /// </summary>
        public class ActiveChannelsEventArgs : NewResultEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ActiveChannelsEventArgs"/> class.
            /// </summary>
            /// <param name="address">Address.</param>
            /// <param name="isActive">If set to<c>true</c> is active.</param>
            public ActiveChannelsEventArgs(ChannelResultAddress address, bool isActive) : base(address)
            {
                IsActive = isActive;
            }


            /// <summary>
            /// Specifies whether the results of this channel contain input data or not.
            /// </summary>
            public bool IsActive { get; }
        }

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultsChannel"/> class.
        /// </summary>
        /// <param name="id">Identification number of the results channel.</param>
        /// <param name="parent">The segment results the channel belongs to.</param>
        protected ResultsChannel(int id, ResultsSegment parent)
        {
            ID = id;
            ParentSegment = parent;
        }

        #endregion

        internal void Copy(ResultsChannel source)
        {
            ID = source.ID;
            // signalExponent and isActive are copied without raising EvtActiveChannelChanged.
            signalExponent = source.signalExponent;
            isActive = source.isActive;
            CopyInternal(source);
        }

        /// <summary>
        /// Signals the parameter changed.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        protected void SignalParameterChanged(enResultsInput parameter)
        {
            var evt = new ResultsChangedEventArgs(GetResultAddress());
            evt.Parameter = parameter;
            SignalResultsChanged(evt);
        }

        /// <summary>
        /// Scale exponent of the signal values. With -12, a stored value of 5 means 5 × 10^-12.
        /// </summary>
        protected int signalExponent = -12;
        protected object syncLock = new object();
    }
}
