using System;
using System.Collections.Generic;

namespace GalmeNex
{
    public class DACSettings
    {
        public int PathID { get; }
        public int AssignedStimulatorID { get; }

        #region Fields

        /// <summary>
        /// The amplification factor this channel is subject to.
        /// </summary>
        private Double ampFactor;

        #endregion

        #region Constants/Structures

        /// <summary>
        /// Gets the possible minAmpFactor amplification.
        /// </summary>
        private const Double minAmpFactor = -1.999d;

        /// <summary>
        /// Gets the possible maxAmpFactor amplification.
        /// </summary>
        private const Double maxAmpFactor = 1.999d;

        #endregion

        #region Properties

        /// <summary>
        /// AmplicationFactor prperty.
        /// </summary>
        public Double AmplificationFactor
        {
            // Always within [-1.999, 1.999].
            get { return ampFactor; }
            set
            {
                // Force value to be in [minFactor, maxFactor]
                ampFactor = Math.Min(Math.Max(minAmpFactor, value), maxAmpFactor);
                return;
            }
        }
        /// <summary>
        /// AssignedChIDs property, never null.
        /// </summary>
        public List<int> AssignedChIDs { get; }

        public List<int> AssignedWellIDs { get; }


        #endregion

        #region Constructors

        /// <summary>
        /// Creates a DAC setting for the given path and stimulator with amplification factor 1.
        /// </summary>
        public DACSettings(int pathID, int stimulatorID)
        {
            // PathID and AssignedStimulatorID cannot change after construction.
            this.PathID = pathID;
            this.AssignedStimulatorID = stimulatorID;
            // The factor goes through the clamping setter; callers may overwrite it afterwards.
            AmplificationFactor = 1;
            AssignedChIDs = new List<int>();
            AssignedWellIDs = new List<int>();
        }

        #endregion
    }
}
