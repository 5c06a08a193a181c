/*
 * Helpers that validate and resolve encoding and culture names given on the command line, plus
 * substring functions that clip instead of throwing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace common
{
    static class Tools
    {
        internal static bool CultureInfoCheck(string ci)
        {
            // A culture matches by name, ignoring case, or by its LCID written in decimal, such as
            // "en-US" or "1033".
            var q = CultureInfo.GetCultures(CultureTypes.AllCultures).Where(i => String.Compare(i.Name, ci, true) == 0 || i.LCID.ToString() == ci);
            return q.Count() > 0;
        }

        internal static bool EncodingCheck(string enc)
        {
            // An encoding matches by name, ignoring case, or by code page number, such as "utf-8"
            // or "65001".
            var q = Encoding.GetEncodings().Where(e => String.Compare(e.Name, enc, true) == 0 || e.CodePage.ToString() == enc );
            return q.Count() > 0;
        }

        internal static CultureInfo CultureInfoFrom(string ci)
        {
            // Blank text gives null, which Context reads as "leave unchanged". Otherwise First
            // throws when nothing matches, so the matching check must pass first.
            if (IsNullOrWhiteSpace(ci)) return null;
            var q = CultureInfo.GetCultures(CultureTypes.AllCultures).Where(i => String.Compare(i.Name, ci, true) == 0 || i.LCID.ToString() == ci);
            return q.First();
        }

        internal static Encoding EncodingFrom(string enc)
        {
            if (IsNullOrWhiteSpace(enc)) return null;
            var q = Encoding.GetEncodings().Where(e => String.Compare(e.Name, enc, true) == 0 || e.CodePage.ToString() == enc );
            return q.First().GetEncoding();
        }

        internal static bool IsNullOrWhiteSpace(string s)
        {
            return String.IsNullOrWhiteSpace(s);
        }

        internal static String SaveSubstring(this string s, int startIndex)
        {
            if (String.IsNullOrEmpty(s)) return s;
            // A startIndex equal to Length also gives "" through Substring. For example,
            // "abc".SaveSubstring(5) is "" and "abc".SaveSubstring(1, 10) is "bc".
            if (startIndex > s.Length) return "";
            return s.Substring(startIndex);
        }

        internal static String SaveSubstring(this string s, int startIndex, int length)
        {
            if (String.IsNullOrEmpty(s)) return s;
            if (startIndex > s.Length) return "";
            if (length > s.Length - startIndex) return s.Substring(startIndex);
            return s.Substring(startIndex, length);
        }

    }
}
