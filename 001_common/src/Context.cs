using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace common
{
  /// <summary>
  /// used to temporarily switch to another encoding/culture context in the program
  /// remarks: use by "using (new Context(ci, enc))" for example
  /// </summary>
  class Context: IDisposable
  {
    Encoding OrgInputEncoding;
    Encoding OrgOutputEncoding;

    CultureInfo OrgCultureInfo;
    CultureInfo OrgUICultureInfo;


    /// <summary>
    /// init context with encoding
    /// </summary>
    /// <param name="outenc"></param>
    public Context(Encoding outenc)
    {
      Set(null, null, outenc);
    }


    /// <summary>
    /// init context with culture and encoding
    /// </summary>
    /// <param name="ci"></param>
    /// <param name="outenc"></param>
    public Context(CultureInfo ci, Encoding outenc)
    {
      Set(null, ci, outenc);
    }


    /// <summary>
    /// init context with input and output encodings and culture
    /// </summary>
    /// <param name="inenc"></param>
    /// <param name="ci"></param>
    /// <param name="outenc"></param>
    public Context(Encoding inenc, CultureInfo ci, Encoding outenc)
    {
      Set(inenc, ci, outenc);
    }


    /// <summary>
    /// execute all the stuff
    /// </summary>
    /// <param name="inenc"></param>
    /// <param name="ci"></param>
    /// <param name="outenc"></param>
    void Set(Encoding inenc, CultureInfo ci, Encoding outenc)
    {
      // All four originals are captured before anything changes, so Dispose can restore them
      // whichever arguments were null.
      OrgInputEncoding=Console.InputEncoding;
      OrgCultureInfo=Thread.CurrentThread.CurrentCulture;
      OrgUICultureInfo=Thread.CurrentThread.CurrentUICulture;
      OrgOutputEncoding=Console.OutputEncoding;

      if (inenc!=null)
      {
        var s=Console.OpenStandardInput();
        // Standard input is re-wrapped with a reader in the requested encoding, leaving
        // Console.InputEncoding itself unchanged.
        Console.SetIn(new StreamReader(s, inenc));
      }

      if (ci!=null) Thread.CurrentThread.CurrentCulture=ci;
      if (ci!=null) Thread.CurrentThread.CurrentUICulture=ci;

      var o=Console.OpenStandardOutput();
      // A fresh writer is installed even when no encoding is given, falling back to the current
      // output encoding; AutoFlush keeps output visible at once without a Flush on exit.
      var enc=outenc??Console.OutputEncoding;
      // UTF-8 goes out without a byte order mark, which would stand in front of the first line.
      if (enc.CodePage==Encoding.UTF8.CodePage) enc=new UTF8Encoding(false);
      Console.SetOut(new StreamWriter(o, enc) { AutoFlush=true });
    }

    #region init/dispose pattern

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// resets the encoding/culture to its original state
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Only the encodings and cultures are restored; the reader and writer installed by Set
        // stay in place.
        if (OrgInputEncoding!=null) Console.InputEncoding=OrgInputEncoding;
        if (OrgOutputEncoding!=null) Console.OutputEncoding=OrgOutputEncoding;

        if (OrgCultureInfo!=null) Thread.CurrentThread.CurrentCulture=OrgCultureInfo;
        if (OrgUICultureInfo!=null) Thread.CurrentThread.CurrentUICulture=OrgUICultureInfo;
      }
    }


    ~Context()
    {
      // From the finalizer nothing is restored, since console and thread state should not be
      // touched on the finalizer thread.
      Dispose(false);
    }

    #endregion
  }
}
