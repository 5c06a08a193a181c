/*
 * Temporarily switches console encodings and the current thread's culture, then restores them when
 * disposed. Each constructor captures the current input and output encodings and both cultures,
 * then applies whatever was given. Null arguments leave a setting alone, except that standard
 * output is always rewrapped in a new auto-flushing writer. Meant for a using block around work
 * that reads and writes the console.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace common
{
    class Context : IDisposable
    {
        private Encoding OrgInputEncoding = null;
        private Encoding OrgOutputEncoding = null;
        private CultureInfo OrgCultureInfo = null;
        private CultureInfo OrgUICultureInfo = null;

        public Context(Encoding outenc)
        {
            Set(null, null, outenc);
        }

        public Context(CultureInfo ci, Encoding outenc)
        {
            Set(null, ci, outenc);
        }

        public Context(Encoding inenc, CultureInfo ci, Encoding outenc)
        {
            Set(inenc, ci, outenc);
        }

        private void Set(Encoding inenc, CultureInfo ci, Encoding outenc)
        {
            OrgInputEncoding = Console.InputEncoding;
            OrgCultureInfo = Thread.CurrentThread.CurrentCulture;
            OrgUICultureInfo = Thread.CurrentThread.CurrentUICulture;
            OrgOutputEncoding = Console.OutputEncoding;

            if (inenc != null)
            {
                // Wrapping the raw standard input stream makes Console.ReadLine decode with the
                // chosen encoding. Console.InputEncoding itself is not changed.
                var stdin = Console.OpenStandardInput();
                Console.SetIn(new StreamReader(stdin, inenc));
            }

            if (ci != null) Thread.CurrentThread.CurrentCulture = ci;
            if (ci != null) Thread.CurrentThread.CurrentUICulture = ci;

            var stdout = Console.OpenStandardOutput();
            // With no output encoding given, the console's current one is reused, and the writer
            // is still replaced.
            var encoding = outenc ?? Console.OutputEncoding;
            // UTF-8 goes out without a byte order mark, which would stand in front of the first line.
            if (encoding.CodePage == Encoding.UTF8.CodePage) encoding = new UTF8Encoding(false);
            Console.SetOut(new StreamWriter(stdout, encoding) { AutoFlush = true});
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
 
        /// <summary>
        /// Restores only the saved encodings and cultures. The finalizer passes false and restores
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (OrgInputEncoding != null) Console.InputEncoding = OrgInputEncoding;
                if (OrgOutputEncoding != null) Console.OutputEncoding = OrgOutputEncoding;
                if (OrgCultureInfo != null) Thread.CurrentThread.CurrentCulture = OrgCultureInfo;
                if (OrgUICultureInfo != null) Thread.CurrentThread.CurrentUICulture = OrgUICultureInfo;
            }
        }
 
        ~Context()
        {
            Dispose(false);
        }
    }


}
