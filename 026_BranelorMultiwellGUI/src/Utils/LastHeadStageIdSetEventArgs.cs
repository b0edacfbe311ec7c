using System;

namespace Branelor.Multiwell.GUI.Utils
{
    /// <summary>
    /// A <see cref="EventArgs"/> object for fireing an event when a new last used headstage id has been set.
    /// </summary>
    public class LastHeadStageIdSetEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the id given to the constructor; the public setter lets handlers overwrite it.
        /// </summary>
        public string NewHeadsStageId { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newHsId">New last used id</param>
        public LastHeadStageIdSetEventArgs(string newHsId)
        {
            NewHeadsStageId = newHsId;
        }
    }
}
