using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Security;

namespace GalmeNex
{
    /// <summary>
    /// Provides information about a well in a multi-electrode array plate
    /// </summary>
    public class InfoWell
    {
        /// <summary>
        /// ID of the well. -1 if electrode array is part of an Incuba8 or not a part of a multiwell at all.
        /// </summary>
        public int ID { get; internal set; }

        /// <summary>
        /// Location of the array with the highest precision. Array is 9.4mm x 9.4mm
        /// </summary>
        public Location Location { get; internal set; }

        /// <summary>
        /// Grid location of the array. MultiwellMEA1.0/2.x plate is 4x1, Fixed-MEA Plate is 2x2.
        /// </summary>
        public Location GridLocation { get; internal set; }

        /// <summary>
        /// Label that is printed on the MultiwellMEA-Plate. Is equal to the label of the array. Useful to find a well in the lab.
        /// </summary>
        public string Label { get; internal set; }

        /// <summary>
        /// Number of columns in the electrode grid space.
        /// </summary>
        public int ElectrodeGridColumns { get; internal set; }

        /// <summary>
        /// Number of rows in the electrode grid space.
        /// </summary>
        public int ElectrodeGridRows { get; internal set; }

        /// <summary>
        /// List of all recording electrodes including information when PlateInfo is available.
        /// </summary>
        public List<InfoElectrode> RecordingElectrodes { get; internal set; }

        /// <summary>
        /// List of all stimulation electrodes including information when PlateINfo is available.
        /// </summary>
        public List<InfoElectrode> StimulationElectrodes { get; internal set; }
        
        /// <summary>
        /// Constructor for empty instance of PlateWell.
        /// </summary>
        public InfoWell()
        {
            // Defaults mark an unplaced well: ID and both locations are -1, the label is empty and
            // there are no electrodes.
            ID = -1;
            Location = new Location(-1, -1);
            GridLocation = new Location(-1, -1);
            Label = "";
            ElectrodeGridColumns = 0;
            ElectrodeGridRows = 0;
            RecordingElectrodes = new List<InfoElectrode>();
            StimulationElectrodes = new List<InfoElectrode>();
        }

        /// <summary>
        /// Returns an electrode by column and row position.
        /// If no electrode found, null is returned.
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public InfoElectrode GetElectrode(int column, int row)
        {
            // Recording electrodes are searched first, so an electrode listed in both lists is
            // found here.
            foreach (var electrode in RecordingElectrodes)
            {
                if (electrode.GridLocation.X == column && electrode.GridLocation.Y == row)
                    return electrode;
            }
            // Reached only when no recording electrode sits at this grid position.
            foreach (var electrode in StimulationElectrodes)
            {
                if (electrode.GridLocation.X == column && electrode.GridLocation.Y == row)
                    return electrode;
            }
            // Null, not an exception, means no electrode at that column and row, including any
            // position outside the grid.
            return null;
        }

        /// <summary>
        /// Returns a copy of this instance with all deep copies included.
        /// </summary>
        /// <returns></returns>
        public InfoWell CreateCopy()
        {
            // Locations and electrodes are rebuilt so that changes to the copy never reach this
            // instance.
            InfoWell copy = new InfoWell();
            copy.ID = ID;
            copy.Location = new Location(Location.X, Location.Y);
            copy.ElectrodeGridColumns = ElectrodeGridColumns;
            copy.ElectrodeGridRows = ElectrodeGridRows;
            copy.GridLocation = new Location(GridLocation.X, GridLocation.Y);
            copy.Label = Label;
            // Each electrode is copied on its own, so one that was shared by both lists ends up as
            // two separate objects in the copy.
            foreach (var electrode in RecordingElectrodes)
            {
                copy.RecordingElectrodes.Add(electrode.CreateCopy());
            }
            foreach (var electrode in StimulationElectrodes)
            {
                copy.StimulationElectrodes.Add(electrode.CreateCopy());
            }
            return copy;
        }
    }
}
