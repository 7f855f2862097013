using System;
using System.Globalization;

namespace Models.CSharp
{
    /// <summary>Small string helpers used by the models and the accounting pipe.</summary>
    public static class StringExtensions
    {
        /// <summary>The last <paramref name="length"/> characters (the whole string when shorter).</summary>
        public static string Right(this string value, int length)
        {
            if (value == null)
                return null;
            return value.Length <= length ? value : value.Substring(value.Length - length);
        }

        /// <summary>The business date in the first 8 characters (yyyyMMdd) of an HDATE or a CHECK_LINK.</summary>
        public static DateTime FromHdateOrCheckLinkToDate(this string value)
        {
            return DateTime.ParseExact(value.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
