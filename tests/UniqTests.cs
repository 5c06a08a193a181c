/*
 * Runs uniq through Program.Uniq with text piped to standard input. It checks that each run of
 * adjacent equal lines collapses to one line, and it covers the -u, -d and -c selectors, the
 * options that shape the comparison key, input and output encodings, the culture, help and errors.
 * The comparison-key tests add -c and -ci en-US, so the counts show the grouping and the result
 * does not depend on the machine's culture.
 */
using System.Text;
using Xunit;

namespace tests;

public class UniqTests
{
  /// <summary>
  /// Three runs: a twice, b once, c three times.
  /// </summary>
  const string Sorted="a\na\nb\nc\nc\nc\n";

  [Fact]
  public void OneLinePerRunOfEqualLines()
  {
    var r=Program.Uniq(Sorted);

    Assert.Equal("", r.Error);
    Assert.Equal(new[] { "a", "b", "c" }, r.Lines);
  }

  [Fact]
  public void EmptyInputGivesNoOutput()
  {
    // No input means no output at all, not even an empty line.
    Assert.Equal("", Program.Uniq("").Out);
  }

  /// <summary>
  /// -u keeps only runs of length one, and -d only longer runs. Given together with -u and -d, -c
  /// still counts every run.
  /// </summary>
  [Theory]
  [InlineData(new[] { "-u" }, new[] { "b" })]
  [InlineData(new[] { "-d" }, new[] { "a", "c" })]
  [InlineData(new[] { "-c" }, new[] { "2 a", "1 b", "3 c" })]
  [InlineData(new[] { "-c", "-u", "-d" }, new[] { "2 a", "1 b", "3 c" })]
  public void UniqueRepeatedAndCount(string[] args, string[] lines)
  {
    Assert.Equal(lines, Program.Uniq(Sorted, args).Lines);
  }

  /// <summary>
  /// -i merges "a" and "A" into one run led by the first line. In "y 2  a", skipping two fields
  /// leaves the same key as "x 1 a", so doubled blanks do not add a field. With -f 1, "y" and "z"
  /// stay apart, so a line with too few fields does not shrink to an empty key. -s 5 goes past
  /// every line, so all three keys are empty and merge under "ab".
  /// </summary>
  [Theory]
  [InlineData("a\nA\nb\n", new[] { "-i" }, new[] { "2 a", "1 b" })]
  [InlineData("a\nA\nb\n", new string[0], new[] { "1 a", "1 A", "1 b" })]
  [InlineData("x 1 a\ny 2  a\nz 3 b\n", new[] { "-f", "2" }, new[] { "2 x 1 a", "1 z 3 b" })]
  [InlineData("x a\ny\nz\n", new[] { "-f", "1" }, new[] { "1 x a", "1 y", "1 z" })]
  [InlineData("xa\nya\nzb\n", new[] { "-s", "1" }, new[] { "2 xa", "1 zb" })]
  [InlineData("ab\nc\nd\n", new[] { "-s", "5" }, new[] { "3 ab" })]
  [InlineData("abX\nabY\na\nab\n", new[] { "-w", "2" }, new[] { "2 abX", "1 a", "1 ab" })]
  [InlineData("x ab1\ny ab2\nz ac\n", new[] { "-f", "1", "-s", "1", "-w", "1" }, new[] { "2 x ab1", "1 z ac" })]
  public void ComparisonKey(string input, string[] args, string[] lines)
  {
    // -w 2 compares "abX" and "abY" as "ab", while "a" and "ab" differ. Order of steps: skip
    // fields, then characters, then cut to the width. So "x ab1" goes to "ab1", then "b1", then
    // "b", and "z ac" ends as "c".
    Assert.Equal(lines, Program.Uniq(input, args.Concat(new[] { "-c", "-ci", "en-US" }).ToArray()).Lines);
  }

  [Fact]
  public void InputEncoding()
  {
    // é is the single byte E9 in Latin-1, which code page 1252 reads the same way.
    var input=Encoding.Latin1.GetBytes("caf\u00e9\ncaf\u00e9\n");

    Assert.Equal(new[] { "2 caf\u00e9" }, Program.Uniq(input, "-in", "1252", "-c").Lines);
  }

  [Fact]
  public void OutputEncoding()
  {
    // Exact bytes: the UTF-16 mark followed by one "a\n", because the two equal lines merge.
    Assert.Equal(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("a\n")), Program.Uniq("a\na\n", "-out", "utf-16").OutBytes);
  }

  /// <summary>
  /// With -i, tr-TR keeps "i" and "I" apart because Turkish pairs them differently, while en-US
  /// merges them.
  /// </summary>
  [Theory]
  [InlineData("tr-TR", new[] { "1 i", "1 I" })]
  [InlineData("en-US", new[] { "2 i" })]
  public void CultureOfTheComparison(string ci, string[] lines)
  {
    Assert.Equal(lines, Program.Uniq("i\nI\n", "-ci", ci, "-i", "-c").Lines);
  }

  [Fact]
  public void Help()
  {
    var r=Program.Uniq("", "/?");

    Assert.Equal("uniq [parameters]", r.Lines[0]);
    Assert.Contains("-f      [ignore fields]         ignore number of fields", r.Lines);
    Assert.Contains("-in     [encoding]      input encoding", r.Lines);
    Assert.Equal("uniq 1.0.0.0 (c) by solreto.at 2011", r.Lines[^1]);
  }

  /// <summary>
  /// Out-of-range numbers such as -1 are rejected like non-numbers, and an empty argument gives a
  /// message ending in a blank.
  /// </summary>
  [Theory]
  [InlineData(new[] { "-f", "x" }, "Error: 'x' is not a valid integer for option 'ignore fields'")]
  [InlineData(new[] { "-s", "-1" }, "Error: '-1' is not a valid integer for option 'skip characters'")]
  [InlineData(new[] { "-in", "foo" }, "Error: 'foo' is not a valid encoding")]
  [InlineData(new[] { "-ci", "xx" }, "Error: 'xx' is not a valid culture")]
  [InlineData(new[] { "-w" }, "Error at -w: compare characters expected")]
  [InlineData(new[] { "-x" }, "Error at -x: unrecognized option")]
  [InlineData(new[] { "" }, "Error: unknown option ")]
  public void Errors(string[] args, string error)
  {
    var r=Program.Uniq("a\n", args);

    Assert.Equal(error+"\n", r.Error);
    Assert.Equal("", r.Out);
  }
}
