/*
 * Command-line tool that reads sorted lines from standard input and writes one line per run of
 * adjacent lines with equal keys. Options are registered on CommandLineParser, which fills a
 * UniqParameters object. A help request ends the program before parsing, and so does any parse
 * error. The read-and-compare loop runs inside a Context, so the chosen encodings and culture
 * apply to reading, comparing and writing.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace common
{
    class Uniq
    {
        static void Main(string[] args)
        {
            // parse command line parameters
            var uniqueParameters = new UniqParameters();
            
            // Switches are matched case-insensitively; the values after them keep their case.
            var commandline = new CommandLineParser<UniqParameters>(uniqueParameters, true /* toLower */);
            commandline.Add("u", "unique lines only", p => p.UniqueOnly);
            commandline.Add("d", "repeated lines only", p => p.NoUnique);
            commandline.Add("c", "display line count", p => p.Count);
            commandline.Add("i", "ignore case", p => p.IgnoreCase);
            commandline.Add("f", "ignore fields", "ignore number of fields", p => p.IgnoreFields);
            commandline.Add("s", "skip characters", "skip number of characters", p => p.SkipCharacters);
            commandline.Add("w", "compare characters", "compare number of characters", p => p.CompareCharacters);
            commandline.Add("in", "encoding", "input encoding", p => p.InEnc).AddCheck(Tools.EncodingCheck, "'{0}' is not a valid encoding");
            commandline.Add("ci", "culture", "culture info", p => p.CI).AddCheck(Tools.CultureInfoCheck, "'{0}' is not a valid culture");
            commandline.Add("out", "encoding", "output encoding", p => p.OutEnc).AddCheck(Tools.EncodingCheck, "'{0}' is not a valid encoding");
            if (commandline.IsHelp(args, false))
            {
                Console.WriteLine("uniq [parameters]\r\n\r\ndisplays unique lines in sorted file\r\n");
                commandline.DisplayHelp();
                return;
            }
            commandline.Parse(args);
            if (commandline.HasErrors) return;


            try
            {
                using (var context = new Context(Tools.EncodingFrom(uniqueParameters.InEnc), Tools.CultureInfoFrom(uniqueParameters.CI), Tools.EncodingFrom(uniqueParameters.OutEnc)))
                {
                    Regex regex = null;
                    // The comparison key drops the first N whitespace-separated fields, then skips
                    // characters, then keeps a fixed count. With -f 1 -s 1 -w 2 on "x  abc", the
                    // regex removes "x  " leaving "abc", skipping one gives "bc", and keeping two
                    // gives "bc". For -f 0 the pattern matches empty text and changes nothing.
                    if (uniqueParameters.IgnoreFields.HasValue) regex = new Regex(@"^(\S+\s+){" + uniqueParameters.IgnoreFields.Value.ToString() + "}");
                    String input;
                    String output = null;
                    String line = null;
                    int counter = 1;
                    while (true)
                    {
                        input = Console.ReadLine();
                        // t keeps the raw line for printing and becomes null at end of input.
                        String t = input;
                        if (input != null)
                        {
                            if (regex != null) input = regex.Replace(input, "");
                            if (uniqueParameters.SkipCharacters.HasValue) input = input.SaveSubstring((int)uniqueParameters.SkipCharacters.Value);
                            if (uniqueParameters.CompareCharacters.HasValue) input = input.SaveSubstring(0, (int)uniqueParameters.CompareCharacters.Value);
                        }

                        // output holds the key of the current run, line holds its first raw line,
                        // and counter holds its length. Only the first read finds output null,
                        // since a key derived from a non-null line is never null.
                        if (output == null)
                        {
                            output = input;
                            line = t;
                        }
                        else if (String.Compare(input, output, uniqueParameters.IgnoreCase, System.Globalization.CultureInfo.CurrentCulture) == 0)
                        {
                            // Keys are compared in the current culture, which -ci sets through
                            // Context, and -i makes the comparison ignore case.
                            counter++;
                        }
                        else
                        {
                            // A run is flushed when a different key arrives, including the null
                            // key at end of input. -c prints every run as "count line" and
                            // overrides -u and -d, and -u wins over -d. For input a, a, b: the
                            // default prints "a" and "b", -u prints "b", -d prints "a", and -c
                            // prints "2 a" and "1 b".
                            var show = false;
                            if (uniqueParameters.Count) show = true;
                            else if (uniqueParameters.UniqueOnly) show = counter == 1;
                            else if (uniqueParameters.NoUnique) show = counter > 1;
                            else show = true;
                            if (show)
                            {
                                if (uniqueParameters.Count) Console.WriteLine(counter.ToString() + " " + line); else Console.WriteLine(line);
                            }
                            output = input;
                            line = t;
                            counter = 1;
                        }
                        
                        // Breaking only after the comparison lets the null at end of input flush
                        // the last run.
                        if (t == null) break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from setup or from the loop are reported on standard error after the
                // context has restored the console settings.
                commandline.DisplayException(ex);
            }


        }
    }
}
