/*
 * Picks one QT interval out of a list of detections by several rules and returns the pick of every
 * rule at once. SelectQTInterval runs each value of enQTSelectionAlgorithm through a switch to its
 * selector. Each selector filters by detection type where its name says so and compares amplitude
 * or T timestamp. A selector returns null when no interval qualifies, which includes an empty
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.CardioTools;

namespace Branelor.Multiwell.Cardio
{
    /// <summary>
    /// Each value becomes one key in the result of SelectQTInterval, so a new value needs a
    /// matching case in SelectQTIntervalInternal or that call throws.
    /// </summary>
    public enum enQTSelectionAlgorithm
    {
        GlobalExtremum,
        GlobalMinimum,
        GlobalMaximum,
        LatestDetection,
        LatestMinimum,
        LatestMaximum,
    }

    /// <summary>
    /// Changes only what the GlobalExtremum entry selects: the largest absolute amplitude, or the
    /// same pick as GlobalMaximum or GlobalMinimum.
    /// </summary>
    public enum enGlobalExtremumType
    {
        All,
        Maximum,
        Minimum,
    }
    public static class QTSelectorAlgorithm
    {
        /// <summary>
        /// The result has one entry per algorithm, six in all, and any value may be null;
        /// extremumType affects only the GlobalExtremum entry.
        /// </summary>
        public static Dictionary<enQTSelectionAlgorithm, QTIntervalAve> SelectQTInterval(List<QTIntervalAve> qtIntervals, enGlobalExtremumType extremumType = enGlobalExtremumType.All)
        {
            Dictionary<enQTSelectionAlgorithm, QTIntervalAve> result = new Dictionary<enQTSelectionAlgorithm, QTIntervalAve>();
            foreach (var algorithm in (enQTSelectionAlgorithm[])System.Enum.GetValues(typeof(enQTSelectionAlgorithm)))
            {
                result.Add(algorithm, SelectQTIntervalInternal(qtIntervals, algorithm, extremumType));
            }
            return result;
        }

        private static QTIntervalAve SelectQTIntervalInternal(List<QTIntervalAve> qtIntervals,
            enQTSelectionAlgorithm algo, enGlobalExtremumType extremumType = enGlobalExtremumType.All)
        {
            switch (algo)
            {
                case enQTSelectionAlgorithm.GlobalExtremum:
                    return SelectGlobalExtremum(qtIntervals, extremumType);
                case enQTSelectionAlgorithm.GlobalMinimum:
                    return SelectGlobalMinimum(qtIntervals);
                case enQTSelectionAlgorithm.GlobalMaximum:
                    return SelectGlobalMaximum(qtIntervals);
                case enQTSelectionAlgorithm.LatestDetection:
                    return SelectLatestDetection(qtIntervals);
                case enQTSelectionAlgorithm.LatestMinimum:
                    return SelectLatestMinimum(qtIntervals);
                case enQTSelectionAlgorithm.LatestMaximum:
                    return SelectLatestMaximum(qtIntervals);
                default:
                    // Reached only for a value that no case above handles.
                    throw new System.ArgumentOutOfRangeException(nameof(algo), algo, null);
            }
        }

        private static QTIntervalAve SelectGlobalExtremum(List<QTIntervalAve> qtIntervals,
            enGlobalExtremumType extremumType)
        {
            switch (extremumType)
            {
                case enGlobalExtremumType.All:
                    // find maximum amplitude decides which detection is used
                    long maxAmplitude = 0;
                    QTIntervalAve qtMaxInterval = null;
                    foreach (QTIntervalAve qtInterval in qtIntervals)
                    {
                        // Because the running maximum starts at 0, the first interval always
                        // passes, and >= lets a later tie win: for amplitudes -50, 30, 50 the last
                        // interval is chosen.
                        if (System.Math.Abs(qtInterval.TAmplitude) >= maxAmplitude)
                        {
                            maxAmplitude = System.Math.Abs(qtInterval.TAmplitude);
                            qtMaxInterval = qtInterval;
                        }
                    }
                    return qtMaxInterval;
                case enGlobalExtremumType.Maximum:
                    // find maximum amplitude decides which detection is used
                    return SelectGlobalMaximum(qtIntervals);
                case enGlobalExtremumType.Minimum:
                    return SelectGlobalMinimum(qtIntervals);
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(extremumType), extremumType, null);
            }
        }

        /// <summary>
        /// Considers only detections of type Minimum; the strict &lt; keeps the earliest of equal
        /// amplitudes, so -20, -40, -40 picks the second entry.
        /// </summary>
        private static QTIntervalAve SelectGlobalMinimum(List<QTIntervalAve> qtIntervals)
        {
            // find minimum amplitude decides which detection is used
            long minAmplitude = long.MaxValue;
            QTIntervalAve qtMinInterval = null;
            foreach (QTIntervalAve qtInterval in qtIntervals)
            {
                if (qtInterval.TAmplitude < minAmplitude && qtInterval.DetectionType == enTDetectionType.Minimum)
                {
                    minAmplitude = qtInterval.TAmplitude;
                    qtMinInterval = qtInterval;
                }
            }
            return qtMinInterval;
        }

        /// <summary>
        /// Mirror of SelectGlobalMinimum for type Maximum: the highest amplitude wins, and the
        /// earliest entry wins among ties.
        /// </summary>
        private static QTIntervalAve SelectGlobalMaximum(List<QTIntervalAve> qtIntervals)
        {
            // find maximum amplitude decides which detection is used
            long maxAmplitude = long.MinValue;
            QTIntervalAve qtMaxInterval = null;
            foreach (QTIntervalAve qtInterval in qtIntervals)
            {
                if (qtInterval.TAmplitude > maxAmplitude && qtInterval.DetectionType == enTDetectionType.Maximum)
                {
                    maxAmplitude = qtInterval.TAmplitude;
                    qtMaxInterval = qtInterval;
                }
            }
            return qtMaxInterval;
        }

        /// <summary>
        /// Takes the interval with the greatest T timestamp regardless of type; equal timestamps
        /// keep the earlier list entry.
        /// </summary>
        private static QTIntervalAve SelectLatestDetection(List<QTIntervalAve> qtIntervals)
        {
            long latestTimeStamp = long.MinValue;
            QTIntervalAve qtLatestInterval = null;
            foreach (QTIntervalAve qtInterval in qtIntervals)
            {
                if (qtInterval.TTimeStamp > latestTimeStamp)
                {
                    latestTimeStamp = qtInterval.TTimeStamp;
                    qtLatestInterval = qtInterval;
                }
            }
            return qtLatestInterval;
        }

        /// <summary>
        /// Picks the latest timestamp among Minimum detections only, or null if there are none.
        /// </summary>
        private static QTIntervalAve SelectLatestMinimum(List<QTIntervalAve> qtIntervals)
        {
            long latestTimeStamp = long.MinValue;
            QTIntervalAve qtLatestInterval = null;
            foreach (QTIntervalAve qtInterval in qtIntervals)
            {
                if (qtInterval.TTimeStamp > latestTimeStamp && qtInterval.DetectionType == enTDetectionType.Minimum)
                {
                    latestTimeStamp = qtInterval.TTimeStamp;
                    qtLatestInterval = qtInterval;
                }
            }
            return qtLatestInterval;
        }

        /// <summary>
        /// Same as SelectLatestMinimum, but only Maximum detections are considered.
        /// </summary>
        private static QTIntervalAve SelectLatestMaximum(List<QTIntervalAve> qtIntervals)
        {
            long latestTimeStamp = long.MinValue;
            QTIntervalAve qtLatestInterval = null;
            foreach (QTIntervalAve qtInterval in qtIntervals)
            {
                if (qtInterval.TTimeStamp > latestTimeStamp && qtInterval.DetectionType == enTDetectionType.Maximum)
                {
                    latestTimeStamp = qtInterval.TTimeStamp;
                    qtLatestInterval = qtInterval;
                }
            }
            return qtLatestInterval;
        }
    }
}
