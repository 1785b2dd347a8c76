using System.Globalization;

namespace FendeVel
{
    /// <summary>
    /// Class for safe conversion of strings
    /// </summary>
    public static class SafeConverter
    {
        #region Methods

        /// <summary>
        /// Check, is string containts valid double value.
        /// </summary>
        public static bool IsValidDouble(this string str)
        {
            // Throws on a null string, because Replace is called on it.
            return double.TryParse(HandleDecimalSeparator(str), out _);
        }

        /// <summary>
        /// Convert string to double or set value to 0.0, if conversion is impossible.
        /// </summary>
        public static double ToDoubleSafe(this string str)
        {
            // Unparsable text gives 0.0, indistinguishable from a real zero; use IsValidDouble to
            // tell them apart.
            return double.TryParse(HandleDecimalSeparator(str), out var value) ? value : 0.0;
        }

        /// <summary>
        /// Convert all decimal separators to current
        /// </summary>
        private static string HandleDecimalSeparator(string str)
        {
            var ds = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            // Both dot and comma become the current separator, so "1.5" and "1,5" parse alike; a
            // string with grouping separators, such as "1,234.5", ends up with two decimal
            // separators and fails to parse.
            return str.Replace(".", ds).Replace(",", ds);
        }

        #endregion
    }
}
