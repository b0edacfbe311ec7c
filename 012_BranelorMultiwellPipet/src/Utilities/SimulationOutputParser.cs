/*
 * Turns the text log of a pipetting simulation into per-phase lists of liquid movements. Parse
 * scans the log line by line with regular expressions and carries a PipetteState from line to
 * line. Aspirate lines yield VolumeRemoveSteps, and dispense lines yield VolumeAddSteps linked to
 * the last aspiration source. Channel lines set the pipette type, and blow-out or tip-drop lines
 * reset the tip state. Air gaps are removed from the recorded volumes, and each pause waiting for
 * the pipet phase starts a new list, which ParsePreparation requires to be exactly one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Convert = Branelor.Tools.Convert;
using Volume = System.Int64;

namespace Branelor.Multiwell.Pipet.Utilities
{
    public static class SimulationOutputParser
    {
        /// <summary>
        /// Pairs a slot number with a well name made of one row letter followed by a column number,
        /// such as "B5".
        /// </summary>
        public struct WellPosition
        {
            public int Slot
            {
                get;
            }

            public string Well
            {
                get;
            }

            public WellPosition(int slot, string well)
            {
                Slot = slot;
                Well = well;
            }

            /// <summary>
            /// Letter A maps to row 1, and the column is everything after the first character: "C7"
            /// gives (3, 7). A non-numeric tail makes int.Parse throw. A lowercase letter gives a
            /// row above 26 instead of an error.
            /// </summary>
            public (int Row, int Column) GetGridPosition()
            {
                int row = Well[0] - 'A' + 1;
                int column = int.Parse(Well.Substring(1));

                return (row, column);
            }

            /// <summary>
            /// Lists the wells of this well's column from row A downward in the same slot, whatever
            /// this well's own row is. More than 8 rows makes GridPositionToWell throw.
            /// </summary>
            public List<WellPosition> GetWellsInColumn(int rows = 8)
            {
                List<WellPosition> wells = new List<WellPosition>();
                int column = int.Parse(Well.Substring(1));

                for (int i = 0; i < rows; i++)
                {
                    wells.Add(new WellPosition(Slot, GridPositionToWell(i + 1, column)));
                }

                return wells;
            }

            public override string ToString()
            {
                return "(" + Slot + ", " + Well + ")";
            }

            /// <summary>
            /// Inverse of GetGridPosition on an 8 by 12 grid: (2, 5) gives "B5". Out-of-range
            /// indices throw ArgumentException.
            /// </summary>
            public static string GridPositionToWell(int row, int column)
            {
                if (row < 1 || row > 8)
                {
                    throw new ArgumentException("row index out of range");
                }

                if (column < 1 || column > 12)
                {
                    throw new ArgumentException("column index out of range");
                }

                return ((char)('A' + row - 1)) + column.ToString();
            }
        }

        public abstract class VolumeChangeStep
        {
            public Volume Volume
            {
                get;
            }

            public bool UsesSingleChannelPipette
            {
                get;
            }

            protected VolumeChangeStep(Volume volume, bool usesSingleChannelPipette)
            {
                Volume = volume;
                UsesSingleChannelPipette = usesSingleChannelPipette;
            }
        }

        public class VolumeAddStep : VolumeChangeStep
        {
            /// <summary>
            /// Has a setter because Parse fills it in after construction, from the most recently
            /// aspirated well.
            /// </summary>
            public WellPosition Source { get; set; }

            public WellPosition Target
            {
                get;
            }

            public VolumeAddStep(WellPosition target, Volume volume, bool usesSingleChannel) : base(volume, usesSingleChannel)
            {
                Target = target;
            }

            public override string ToString()
            {
                return "Added " + Convert.Volume(Volume) + " from " + Source.ToString();
            }
        }

        public class VolumeRemoveStep : VolumeChangeStep
        {
            public WellPosition Source
            {
                get;
            }

            public VolumeRemoveStep(WellPosition source, Volume volume, bool usesSingleChannel) : base(volume, usesSingleChannel)
            {
                Source = source;
            }

            public override string ToString()
            {
                return "Removed " + Convert.Volume(Volume);
            }
        }

        /// <summary>
        /// Mutable tip state carried across log lines inside Parse. HasAirGap and AirGapVolume hold
        /// a pending air gap until the next dispense subtracts it.
        /// </summary>
        private class PipetteState
        {
            public WellPosition CurrentAspiratePosition
            {
                get;
                set;
            }

            public WellPosition CurrentDispensePosition
            {
                get;
                set;
            }

            public Volume VolumeInTip
            {
                get;
                set;
            }

            public bool IsSingleChannel
            {
                get;
                set;
            }

            public bool HasAirGap
            {
                get;
                set;
            }

            public Volume AirGapVolume
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Throws if any pause line other than one matching the first line started a second list.
        /// </summary>
        public static List<(WellPosition Target, VolumeChangeStep Step)> ParsePreparation(string text)
        {
            List<List<(WellPosition Target, VolumeChangeStep Step)>> steps = Parse(text);

            if (steps.Count != 1)
            {
                throw new Exception("Can't parse simulation log for compound preparation");
            }

            return steps[0];
        }

        /// <summary>
        /// The result always starts with one list, so it is never empty. A pause line appends a new
        /// list, and later steps go to the newest one through Last().
        /// </summary>
        public static List<List<(WellPosition Target, VolumeChangeStep Step)>> Parse(string text)
        {
            List<List<(WellPosition Target, VolumeChangeStep Step)>> preps = new List<List<(WellPosition Target, VolumeChangeStep Step)>>();

            string[] lines = text.Split('\n');

            // The volume capture is digits, a dot, at most one decimal digit, a space and an
            // optional unit prefix before L, e.g. "10.0 uL". The well is a capital letter plus
            // digits, and the slot is the number after " on ".
            Regex reAspirate = new Regex(@"Aspirating ([0-9]+\.[0-9]? .?L) from ([A-Z][0-9]+) .* on ([0-9]+) at");
            Regex reDispensing = new Regex(@"Dispensing ([0-9]+\.[0-9]? .?L) into ([A-Z][0-9]+) .* on ([0-9]+) at");
            Regex reBlowOut = new Regex(@"Blowing out");
            Regex reDropping = new Regex(@"Dropping tip");
            Regex reAirGap = new Regex(@"Air gap");
            Regex reUsingSingleChannel = new Regex(@"Using 1-channel pipette");
            Regex reUsingMultiChannel = new Regex(@"Using 8-channel pipette");
            Regex rePauseRobotForPipetPhase = new Regex(@"Pausing robot operation: Waiting for pipet phase");

            PipetteState state = new PipetteState();

            preps.Add(new List<(WellPosition Target, VolumeChangeStep Step)>());

            foreach (string line in lines)
            {
                // Trimming lets indented lines and lines with a trailing \r from CRLF text still
                // match.
                string trimmedLine = line.Trim();

                Match matchAspirate = reAspirate.Match(trimmedLine);

                if (matchAspirate.Success)
                {
                    VolumeRemoveStep vr = ParseAspirate(matchAspirate.Groups[1].Value, matchAspirate.Groups[2].Value, matchAspirate.Groups[3].Value, state.IsSingleChannel);

                    state.CurrentAspiratePosition = vr.Source;
                    state.VolumeInTip += vr.Volume;

                    // While an air gap is pending, each aspiration overwrites AirGapVolume, so
                    // only the last one before the dispense is subtracted.
                    if (state.HasAirGap)
                    {
                        // we only count steps, where entire air gap is removed
                        // and we omit spill-back steps
                        state.AirGapVolume = vr.Volume;
                    }
                    else
                    {
                        preps.Last().Add((vr.Source, vr));
                    }
                }
                else
                {
                    Match matchDispensing = reDispensing.Match(trimmedLine);

                    if (matchDispensing.Success)
                    {
                        VolumeAddStep va = ParseDispense(matchDispensing.Groups[1].Value, matchDispensing.Groups[2].Value, matchDispensing.Groups[3].Value, state.IsSingleChannel);

                        state.CurrentDispensePosition = va.Target;
                        state.VolumeInTip -= va.Volume;

                        // Example: an "Air gap" line, then an aspiration of A, then a dispense of
                        // D records an add step of D − A and clears the pending gap.
                        if (state.HasAirGap)
                        {
                            // omit the air gap in steps
                            va = new VolumeAddStep(va.Target, va.Volume - state.AirGapVolume, va.UsesSingleChannelPipette);
                            state.HasAirGap = false;
                            state.AirGapVolume = 0;
                        }

                        // This is the well of the most recent aspiration since the last reset.
                        // After a blow-out or tip drop with no new aspiration, it is the default
                        // WellPosition, whose Well is null.
                        va.Source = state.CurrentAspiratePosition;

                        // Dispense steps are keyed by their target well and aspirate steps by
                        // their source well, so the tuple's first item is the well whose volume
                        // changes.
                        preps.Last().Add((va.Target, va));
                    }
                    else if (reBlowOut.Match(trimmedLine).Success)
                    {
                        // we are mostly interested in liquid changes
                        // so we can reset the pipette state after blowing out
                        state = new PipetteState()
                        {
                            IsSingleChannel = state.IsSingleChannel
                        };
                    }
                    else if (reDropping.Match(trimmedLine).Success)
                    {
                        // dropped tips mean no known liquid content, reset state
                        state = new PipetteState()
                        {
                            IsSingleChannel = state.IsSingleChannel
                        };
                    }
                    else if (reUsingSingleChannel.Match(trimmedLine).Success)
                    {
                        state.IsSingleChannel = true;
                    }
                    else if (reUsingMultiChannel.Match(trimmedLine).Success)
                    {
                        state.IsSingleChannel = false;
                    }
                    else
                    {
                        // Air gap and pause lines are checked only when none of the earlier
                        // patterns matched.
                        Match matchAirGap = reAirGap.Match(trimmedLine);

                        if (matchAirGap.Success)
                        {
                            state.HasAirGap = true;
                        }

                        Match matchPipette = rePauseRobotForPipetPhase.Match(trimmedLine);

                        // Skipping a pause whose raw text equals the first log line keeps a log
                        // that opens with a pause from creating an empty leading list.
                        if (matchPipette.Success && line != lines[0])
                        {
                            preps.Add(new List<(WellPosition Target, VolumeChangeStep Step)>());
                        }
                    }
                }
            }

            return preps;
        }

        /// <summary>
        /// Normalizes the captured text before Convert.Volume: "uL" becomes "µl", ".0" is dropped
        /// and ".5 µl" becomes "500 nl". So "10.0 uL" becomes "10 µl" and "2.5 uL" becomes "2500
        /// nl", while other single decimals pass through unchanged.
        /// </summary>
        private static VolumeRemoveStep ParseAspirate(string volume, string well, string slot, bool usesSingleChannel)
        {
            WellPosition target = new WellPosition(int.Parse(slot), well);

            volume = volume.Replace("uL", "µl");
            volume = volume.Replace(".0", "");
            volume = volume.Replace(".5 µl", "500 nl");

            Volume v = Convert.Volume(volume);

            return new VolumeRemoveStep(target, v, usesSingleChannel);
        }

        /// <summary>
        /// Applies the same normalization as ParseAspirate but produces an add step for the
        /// dispensed well.
        /// </summary>
        private static VolumeAddStep ParseDispense(string volume, string well, string slot, bool usesSingleChannel)
        {
            WellPosition target = new WellPosition(int.Parse(slot), well);

            volume = volume.Replace("uL", "µl");
            volume = volume.Replace(".0", "");
            volume = volume.Replace(".5 µl", "500 nl");

            Volume v = Convert.Volume(volume);

            return new VolumeAddStep(target, v, usesSingleChannel);
        }
    }
}
