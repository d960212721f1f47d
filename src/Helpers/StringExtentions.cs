/*
 * Extension wrappers over Regex, String, Char and Uri members that let call sites use method
 * syntax. The Parse methods turn null or unparsable text into null instead of throwing. The short
 * wrappers are marked for aggressive inlining so that the JIT can remove the extra call.
 */
using Solrovan.CurplayTransmitter.Helpers;

namespace Solrovan.CurplayTransmitter.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;

    public static class StringExtentions
    {
        /// <summary>
        /// Uses the static Regex cache, so a pattern that is repeated is not rebuilt each time; a
        /// null string throws ArgumentNullException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsMatch(this String str, String pattern)
        {
            return Regex.IsMatch(str, pattern);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static String ReplaceEx(this String str, String pattern, String replacement)
        {
            return Regex.Replace(str, pattern, replacement);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsNullOrEmpty(this String str)
        {
            return String.IsNullOrEmpty(str);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsNullOrWhiteSpace(this String str)
        {
            return String.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// int.TryParse fails on overflow, so "3000000000" gives null here, while ParseLong returns
        /// it; leading and trailing white space and a sign are accepted.
        /// </summary>
        public static int? ParseInt(this String str)
        {
            if (str == null)
                return null;

            int value;
            if (int.TryParse(str, out value))
                return value;

            return null;
        }

        public static long? ParseLong(this String str)
        {
            if (str == null)
                return null;

            long value;
            if (Int64.TryParse(str, out value))
                return value;

            return null;
        }

        /// <summary>
        /// double.TryParse uses the current culture, so whether "1.5" or "1,5" parses depends on
        /// the machine's regional settings.
        /// </summary>
        public static double? ParseDouble(this String str)
        {
            if (str == null)
                return null;

            double value;
            if (double.TryParse(str, out value))
                return value;

            return null;
        }

        /// <summary>
        /// With the default separator, ["a", "b"] becomes "a, b"; an empty sequence gives an empty
        /// string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static String Join(this IEnumerable<String> list, String separator = ", ")
        {
            return String.Join(separator, list);
        }

        /// <summary>
        /// Percent-encodes every reserved character, so "a b&amp;c" becomes "a%20b%26c"; null input
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static String UrlEscape(this String text)
        {
            return Uri.EscapeDataString(text);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsDigit(this Char ch)
        {
            return Char.IsDigit(ch);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsLetter(this Char ch)
        {
            return Char.IsLetter(ch);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsLetterOrDigit(this Char ch)
        {
            return Char.IsLetterOrDigit(ch);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsLower(this Char ch)
        {
            return Char.IsLower(ch);
        }

        /// <summary>
        /// Unlike IsDigit, Char.IsNumber also accepts numeric characters outside the decimal digit
        /// category, such as '½'.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsNumber(this Char ch)
        {
            return Char.IsNumber(ch);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsUpper(this Char ch)
        {
            return Char.IsUpper(ch);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean IsWhiteSpace(this Char ch)
        {
            return Char.IsWhiteSpace(ch);
        }

        /// <summary>
        /// Char.ToUpper and ToLower without a culture argument use the current culture's casing
        /// rules.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Char ToUpper(this Char ch)
        {
            return Char.ToUpper(ch);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Char ToLower(this Char ch)
        {
            return Char.ToLower(ch);
        }
    }
}
