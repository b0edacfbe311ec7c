// Stand-in for Branelor.MathTools (the maker's library, not served): Interpolate, fills in values of grid positions from measured ones.
using System;
using System.Collections.Generic;

namespace Branelor.MathTools
{
    public static class Interpolate
    {
        /// <summary>
        /// Gives each entry of missing a value weighted by inverse squared distance from the
        /// entries of data; a position that data holds takes its value.
        /// </summary>
        public static List<DataXY> InterpolateMissingData(List<DataXY> data, List<DataXY> missing)
        {
            var result = new List<DataXY>();
            if (data.Count == 0)
            {
                return result;
            }
            foreach (var point in missing)
            {
                double weightSum = 0;
                double valueSum = 0;
                double? exact = null;
                foreach (var known in data)
                {
                    double dx = known.X - point.X;
                    double dy = known.Y - point.Y;
                    double d2 = dx * dx + dy * dy;
                    if (d2 == 0)
                    {
                        exact = known.Value;
                        break;
                    }
                    weightSum += 1 / d2;
                    valueSum += known.Value / d2;
                }
                result.Add(new DataXY
                {
                    ChID = point.ChID,
                    X = point.X,
                    Y = point.Y,
                    Value = (long)Math.Round(exact ?? valueSum / weightSum)
                });
            }
            return result;
        }
    }
}
