/*
 * Rounds to the given decimals with halves away from zero, e.g. 2.5 at 0 places gives 3, then
 * formats it with invariant culture.
 */
using System;
namespace Branelor.Multiwell.Utilities
{
    public static class Extensions
    {
        public static string ToRoundedString(this double originalDouble, int decimalPlaces)
        {
            return Math.Round(originalDouble, decimalPlaces, MidpointRounding.AwayFromZero)
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
