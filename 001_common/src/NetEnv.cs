/*
 * Prints the console's input and output encodings and the current thread culture, after optionally
 * switching culture and output encoding. The parser fills the properties of NetEnvParameters
 * through property expressions and checks the values. A help request ends the program before
 * parsing. A Context then applies the chosen settings around the printing and undoes them
 * afterwards.
 */
using System;
using System.Threading;

namespace common
{
  class NetEnvParameters
  {
    internal string CI { get; set; }
    internal string OutEnc { get; set; }
  }


  class NetEnv
  {
    static void Main(string[] args)
    {
      var parameters=new NetEnvParameters();
      // Passing true lowercases the switches; the culture and encoding values reach the properties
      // as given, and the lookups compare names case-insensitively.
      var parser=new CommandLineParser<NetEnvParameters>(parameters, true);
      // A check runs only when its option got a non-empty value, and {0} in its message becomes
      // that value.
      parser.Add("ci", "culture", "culture info", p => p.CI).AddCheck(Tools.CultureInfoCheck, "'{0}' is not a valid culture");
      parser.Add("out", "encoding", "output encoding", p => p.OutEnc).AddCheck(Tools.EncodingCheck, "'{0}' is not a valid encoding");

      // Only the first argument counts, e.g. "-?", "/h" or "?"; with false, running without
      // arguments prints the settings instead of help.
      if (parser.IsHelp(args, false))
      {
        Console.WriteLine("netenv [parameters]\r\n\r\ndisplays current .Net settings\r\n");
        parser.DisplayHelp();
        return;
      }


      parser.Parse(args);

      // Parse has already written each error to standard error.
      if (parser.HasErrors) return;

      try
      {
        // Disposing the context puts back the saved console encodings and thread cultures.
        using (new Context(Tools.CultureInfoFrom(parameters.CI), Tools.EncodingFrom(parameters.OutEnc)))
        {
          var encoding=Console.InputEncoding;
          Console.WriteLine("input code page: "+encoding.CodePage.ToString());
          Console.WriteLine("input Windows code page: "+encoding.WindowsCodePage.ToString());
          Console.WriteLine("input encoding: "+encoding.EncodingName);

          // The writer installed by Context holds the encoding that output really uses.
          encoding=Console.Out.Encoding;
          Console.WriteLine("output code page: "+encoding.CodePage.ToString());
          Console.WriteLine("output Windows code page: "+encoding.WindowsCodePage.ToString());
          Console.WriteLine("output encoding: "+encoding.EncodingName);

          var culture=Thread.CurrentThread.CurrentCulture;
          Console.WriteLine("culture: "+culture.Name);
          Console.WriteLine("LCID: "+culture.LCID.ToString());
          Console.WriteLine("culture display name: "+culture.DisplayName);
        }
      }
      catch (Exception ex)
      {
        // The exception message goes to standard error like a parser error.
        parser.DisplayException(ex);
      }
    }
  }
}
