// Stand-in for Branelor.Tools (the maker's library, not served): Convert, physical values between
// strings with a unit ("10 ms", "1.5 µM", "50 µV") and whole numbers in the project's base units
// (time in µs, dose in pico-mole, distance in µm, frequency in Hz, voltage in units of 10^exponent V, volume in nl).
using System;
using System.Globalization;

namespace Branelor.Tools
{
    public static class Convert
    {
        private static readonly (string Prefix, int Exponent)[] prefixes =
        {
            ("p", -12), ("n", -9), ("µ", -6), ("u", -6), ("m", -3), ("", 0), ("k", 3), ("M", 6), ("G", 9)
        };

        // Parses "<number> <prefix><unit>" into the value in units of 10^exponent.
        private static bool TryParse(string text, string unit, int exponent, out long value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            string s = text.Trim();
            // "± x" is an interval x either side, read as its full width 2x ("± 10 ms" is 20 ms).
            if (s.StartsWith("±", StringComparison.Ordinal))
            {
                bool ok = TryParse(s.Substring(1), unit, exponent, out value);
                value *= 2;
                return ok;
            }
            int split = 0;
            while (split < s.Length && (char.IsDigit(s[split]) || s[split] == '.' || s[split] == '-' || s[split] == '+' || s[split] == 'e' || s[split] == 'E'))
            {
                split++;
            }
            if (!double.TryParse(s.Substring(0, split), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return false;
            }
            string suffix = s.Substring(split).Trim();
            if (suffix.Length == 0)
            {
                value = (long)Math.Round(number);
                return true;
            }
            if (!suffix.EndsWith(unit, StringComparison.Ordinal))
            {
                return false;
            }
            string prefix = suffix.Substring(0, suffix.Length - unit.Length);
            foreach (var p in prefixes)
            {
                if (p.Prefix == prefix)
                {
                    value = (long)Math.Round(number * Math.Pow(10, p.Exponent - exponent));
                    return true;
                }
            }
            return false;
        }

        // Formats a value in units of 10^exponent with the largest prefix that keeps it at 1 or more.
        private static string Format(long value, string unit, int exponent)
        {
            if (value == 0)
            {
                return "0 " + unit;
            }
            double v = value * Math.Pow(10, exponent);
            foreach (var p in new[] { ("G", 9), ("M", 6), ("k", 3), ("", 0), ("m", -3), ("µ", -6), ("n", -9), ("p", -12) })
            {
                if (Math.Abs(v) >= Math.Pow(10, p.Item2) * 0.9999999)
                {
                    return (v / Math.Pow(10, p.Item2)).ToString("0.###", CultureInfo.InvariantCulture) + " " + p.Item1 + unit;
                }
            }
            return v.ToString(CultureInfo.InvariantCulture) + " " + unit;
        }

        private static string FormatIn(long value, string unitWithPrefix, string unit, int exponent)
        {
            TryParse("1 " + unitWithPrefix, unit, exponent, out long one);
            return (value / (double)one).ToString("0.###", CultureInfo.InvariantCulture) + " " + unitWithPrefix;
        }

        // Times also take minutes and hours ("2 min", "1 h").
        private static bool TryParseTime(string time, out long value)
        {
            string t = time?.Trim() ?? "";
            foreach (var (unit, seconds) in new[] { ("min", 60), ("h", 3600) })
            {
                if (t.EndsWith(" " + unit, StringComparison.Ordinal) && TryParse(t.Substring(0, t.Length - unit.Length) + "s", "s", -6, out value))
                {
                    value *= seconds;
                    return true;
                }
            }
            return TryParse(time, "s", -6, out value);
        }

        public static long Time(string time)
        {
            if (TryParseTime(time, out long value))
            {
                return value;
            }
            throw new FormatException("Invalid time: " + time);
        }

        public static string Time(long timeInMicroSeconds) => Format(timeInMicroSeconds, "s", -6);

        public static ResultTuple TryConvertTime(string time, out long timeInMicroSeconds)
        {
            return TryParseTime(time, out timeInMicroSeconds) ? ResultTuple.CreateOkTuple() : ResultTuple.CreateFailTuple("Invalid time: " + time);
        }

        public static string Dose(long doseInPicoMole) => Format(doseInPicoMole, "M", -12);

        public static long Dose(string dose)
        {
            if (TryParse(dose, "M", -12, out long value))
            {
                return value;
            }
            throw new FormatException("Invalid dose: " + dose);
        }

        // Distances are whole µm.
        public static int Distance(string distance)
        {
            if (TryParse(distance, "m", -6, out long value))
            {
                return (int)value;
            }
            throw new FormatException("Invalid distance: " + distance);
        }

        public static string Distance(int distanceInMicroMeter) => Format(distanceInMicroMeter, "m", -6);

        // Frequencies are whole Hz, written in Hz below 200 kHz and in kHz from there on.
        public static int Frequency(string frequency)
        {
            if (TryParse(frequency, "Hz", 0, out long value))
            {
                return (int)value;
            }
            throw new FormatException("Invalid frequency: " + frequency);
        }

        public static string Frequency(int frequencyInHz)
        {
            return frequencyInHz < 200 * 1000 ? frequencyInHz.ToString(CultureInfo.InvariantCulture) + " Hz" : FormatIn(frequencyInHz, "kHz", "Hz", 0);
        }

        public static ResultTuple TryConvertDose(string dose, out long doseInPicoMole)
        {
            return TryParse(dose, "M", -12, out doseInPicoMole) ? ResultTuple.CreateOkTuple() : ResultTuple.CreateFailTuple("Invalid dose: " + dose);
        }

        public static ResultTuple TryConvertDose(long doseInPicoMole, out string dose)
        {
            dose = Dose(doseInPicoMole);
            return ResultTuple.CreateOkTuple();
        }

        // Volumes are whole nl ("10 µl" is 10000).
        public static long Volume(string volume)
        {
            if (TryParse(volume, "l", -9, out long value))
            {
                return value;
            }
            throw new FormatException("Invalid volume: " + volume);
        }

        public static string Volume(long volumeInNanoLiter) => Format(volumeInNanoLiter, "l", -9);

        public static long Voltage(string voltage, int exponent)
        {
            if (TryParse(voltage, "V", exponent, out long value))
            {
                return value;
            }
            throw new FormatException("Invalid voltage: " + voltage);
        }

        public static string Voltage(long value, int exponent) => Format(value, "V", exponent);

        public static string Voltage(long value, string unit, int exponent) => FormatIn(value, unit, "V", exponent);
    }
}
