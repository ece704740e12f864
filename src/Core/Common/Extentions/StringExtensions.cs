/*
 * String helpers. They replace the first occurrence of a substring, test whether text looks
 * numeric, escape the five XML special characters, and round numeric text to a whole number.
 */
using System;
using System.Globalization;
using System.Text;

namespace Melradex.Core.Common.Extentions
{
    public static class StringExtensions
    {
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            // Ordinal match with no culture rules. For example, "a-b-c".ReplaceFirst("-", "+")
            // gives "a+b-c". An empty search string is found at 0, so replace is put in front.
            int pos = text.IndexOf(search, StringComparison.Ordinal);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }


        public static bool IsNumeric(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }

            // Handle possible negative sign at the start of the string
            if (s.StartsWith("-"))
            {
                // Only one leading minus is removed. "-12.5" passes, while "1e5" and "+3" fail.
                s = s.Substring(1);
            }
            // Every remaining character must be a digit or a decimal point
            foreach (char c in s)
            {
                if (!char.IsDigit(c) && c != '.')
                {
                    return false;
                }
            }
            return true;
        }

        public static string ReplaceXmlSpecialCharacters(string xmlString)
        {
            StringBuilder strOutput = new StringBuilder(xmlString);

            // Must be done first!  '&' is in the replacement string of all other entities.
            //
            strOutput.Replace("&", "&amp;");

            strOutput.Replace("<", "&lt;");
            strOutput.Replace(">", "&gt;");
            strOutput.Replace("\"", "&quot;");
            strOutput.Replace("'", "&apos;");

            return strOutput.ToString();
        }

        public static string RoundStringToString(this string val)
        {
            decimal d;
            // NumberStyles.Any accepts signs, group separators, currency symbols and exponents,
            // using the current culture.
            if (decimal.TryParse(val, NumberStyles.Any, CultureInfo.CurrentCulture, out d))
            {
                // Math.Round on a decimal rounds halves to even, so "2.5" gives "2" and "3.5"
                // gives "4". Text that does not parse is returned unchanged.
                return Math.Round(d).ToString();
            }

            return val;
        }
    }
}
