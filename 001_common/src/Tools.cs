/*
 * Looks up cultures and encodings from text that is either a name, matched without regard to case,
 * or a number printed in decimal, and adds substring helpers for strings that may be too short.
 * The Check methods report whether a lookup would find a match, and the From methods return the
 * first match. A From call on non-blank text that matches nothing throws from First, so its Check
 * partner tells beforehand whether that would happen.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace common
{
  static class Tools
  {
    // general tools

    internal static bool CultureInfoCheck(string ci)
    {
      // Compares the name ignoring case or the LCID as decimal text, so "de-AT", "DE-at" and
      // "3079" all find German (Austria).
      var exists=CultureInfo.GetCultures(CultureTypes.AllCultures).Where(i => String.Compare(i.Name, ci, true)==0 || i.LCID.ToString()==ci);
      return exists.Count()>0;
    }


    internal static bool EncodingCheck(string enc)
    {
      var exists=Encoding.GetEncodings().Where(e => String.Compare(e.Name, enc, true)==0 || e.CodePage.ToString()==enc);
      return exists.Count()>0;
    }


    internal static CultureInfo CultureInfoFrom(string ci)
    {
      // Blank or null text gives null instead of a lookup.
      if (IsNullOrWhiteSpace(ci)) return null;
      var exists=CultureInfo.GetCultures(CultureTypes.AllCultures).Where(i => String.Compare(i.Name, ci, true)==0 || i.LCID.ToString()==ci);
      // First throws InvalidOperationException when no culture matches.
      return exists.First();
    }


    internal static Encoding EncodingFrom(string enc)
    {
      if (IsNullOrWhiteSpace(enc)) return null;
      var exists=Encoding.GetEncodings().Where(e => String.Compare(e.Name, enc, true)==0 || e.CodePage.ToString()==enc);
      // GetEncoding turns the EncodingInfo that was found into a usable Encoding.
      return exists.First().GetEncoding();
    }


    internal static bool IsNullOrWhiteSpace(string s)
    {
      return String.IsNullOrWhiteSpace(s);
    }


    // string functions

    internal static string SaveSubstring(this string s, int startIndex)
    {
      // Null and empty strings come back unchanged, and a start past the end gives "". A start
      // equal to the length goes on to Substring, which also gives "".
      if (String.IsNullOrEmpty(s)) return s;
      else if (startIndex>s.Length) return "";
      else return s.Substring(startIndex);
    }


    internal static string SaveSubstring(this string s, int startIndex, int length)
    {
      // Only the start is guarded: if startIndex+length runs past the end, Substring still throws.
      if (String.IsNullOrEmpty(s)) return s;
      else if (startIndex>s.Length) return "";
      else return s.Substring(startIndex, length);
    }
  }
}
