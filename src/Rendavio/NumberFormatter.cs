/*
 * Formats unsigned counts for display. Format reuses one static builder and clears it on each
 * call; AppendNumberFormat writes into a builder the caller supplies. Separators, and any value
 * under 1000, use invariant-culture grouping.
 */
using System.Globalization;
using System.Text;

namespace Rendavio
{
    /// <summary>
    /// Numbers as the UI shows them: with thousands separators (1,234,567), or shortened with a
    /// K/M/B/T suffix (BigNumber: 12K; BigFloatingNumber keeps one decimal: 12.3K).
    /// </summary>
    public static class NumberFormatter
    {
        public enum NumberFormat
        {
            Separators,
            BigNumber,
            BigFloatingNumber
        }

        private static readonly string[] s_suffixes = { "", "K", "M", "B", "T" };

        private static readonly StringBuilder s_builder = new StringBuilder(32);

        public static string Format(ulong value, NumberFormat format)
        {
            s_builder.Length = 0;
            AppendNumberFormat(s_builder, value, format);
            return s_builder.ToString();
        }

        public static void AppendNumberFormat(StringBuilder builder, ulong value, NumberFormat format)
        {
            if (format == NumberFormat.Separators || value < 1000)
            {
                builder.Append(value.ToString("N0", CultureInfo.InvariantCulture));
                return;
            }

            int suffix = 0;
            ulong unit = 1;
            // Multiplies the unit by 1000 until the value is below 1000 units or the T suffix is
            // reached. Example: 12,345,678 ends with unit 1,000,000, suffix M, whole 12.
            while (suffix < s_suffixes.Length - 1 && value / unit >= 1000)
            {
                unit *= 1000;
                ++suffix;
            }

            ulong whole = value / unit;
            builder.Append(whole);

            // The decimal is truncated, not rounded, and shown only below 100 units. For
            // 12,345,678 the tenth is 3, giving 12.3M; 123,456 stays 123K; 12,000 shows 12K with
            // no ".0".
            if (format == NumberFormat.BigFloatingNumber && whole < 100)
            {
                ulong tenth = (value % unit) * 10 / unit;
                if (tenth != 0)
                {
                    builder.Append('.');
                    builder.Append(tenth);
                }
            }

            builder.Append(s_suffixes[suffix]);
        }

        /// <summary>
        /// At most two decimals, none when they are zero (1.5, 0.25, 3).
        /// </summary>
        public static string FormatNumberMaxTwoDigits(float value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
