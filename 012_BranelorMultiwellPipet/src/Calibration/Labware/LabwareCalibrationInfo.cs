/*
 * Data record for one labware calibration. Only OpentronsID is fixed at construction; the hash,
 * offsets, modification time and version can all be set afterwards.
 */
using System;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    public class LabwareCalibrationInfo
    {
        public string Hash { get; set; }

        public string OpentronsID { get; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public double OffsetZ { get; set; }

        public DateTime Modified { get; set; }

        public int Version { get; set; }

        public LabwareCalibrationInfo(string opentronsID)
        {
            OpentronsID = opentronsID;
        }
    }
}
