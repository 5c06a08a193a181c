/*
 * Runs netenv through Program.NetEnv and checks its report of console code pages, encodings and
 * culture. It also checks how -ci and -out change that report, which switches show help, and how
 * bad arguments are reported. Report lines are recognised by their label before the first colon.
 * Every error case expects one line on standard error and no output at all.
 */
using Xunit;

namespace tests;

public class NetEnvTests
{
  [Fact]
  public void AloneReportsEncodingsAndCulture()
  {
    var r=Program.NetEnv();

    Assert.Equal("", r.Error);
    // Nine labels in a fixed order, with input settings before output and culture last.
    Assert.Equal(new[] { "input code page", "input Windows code page", "input encoding",
      "output code page", "output Windows code page", "output encoding",
      "culture", "LCID", "culture display name" }, r.Lines.Select(l => l.Split(':')[0]));
    Assert.Matches("^input code page: [0-9]+$", r.Lines[0]);
  }

  [Theory]
  [InlineData("de-AT")]
  [InlineData("3079")]
  [InlineData("DE-at")]
  public void CultureByNameOrLcid(string ci)
  {
    var r=Program.NetEnv("-ci", ci);

    Assert.Equal(new[] { "culture: de-AT", "LCID: 3079", "culture display name: German (Austria)" }, r.Lines[6..]);
  }

  [Theory]
  [InlineData("utf-16")]
  [InlineData("1200")]
  public void OutputEncodingByNameOrCodePage(string enc)
  {
    var r=Program.NetEnv("-out", enc, "-ci", "de-AT");

    // UTF-16 output starts with the little-endian mark FF FE, then 'i' as the two bytes 69 00, the
    // first letter of "input code page".
    Assert.Equal(new byte[] { 0xFF, 0xFE, (byte)'i', 0 }, r.OutBytes[..4]);
    // Decoded as UTF-16 here because Result.Out would read these bytes as UTF-8.
    var text=System.Text.Encoding.Unicode.GetString(r.OutBytes);
    Assert.Contains("output code page: 1200", text);
    Assert.Contains("LCID: 3079", text);
  }

  /// <summary>
  /// Four spellings give help: "-?", "-h", "/?" and a bare "?".
  /// </summary>
  [Theory]
  [InlineData("-?")]
  [InlineData("-h")]
  [InlineData("/?")]
  [InlineData("?")]
  public void Help(string arg)
  {
    var r=Program.NetEnv(arg);

    Assert.Equal(new[] { "netenv [parameters]", "displays current .Net settings",
      "-ci     [culture]       culture info", "-out    [encoding]      output encoding",
      "netenv 1.0.0.0", "netenv 1.0.0.0 (c) by solreto.at 2011" }, r.Lines);
  }

  /// <summary>
  /// A value that is not a valid culture or encoding, an unknown switch, a switch with no value,
  /// and a bare word each produce a different message.
  /// </summary>
  [Theory]
  [InlineData(new[] { "-ci", "xx-YY" }, "Error: 'xx-YY' is not a valid culture")]
  [InlineData(new[] { "-out", "foo" }, "Error: 'foo' is not a valid encoding")]
  [InlineData(new[] { "-zz" }, "Error at -zz: unrecognized option")]
  [InlineData(new[] { "-ci" }, "Error at -ci: culture expected")]
  [InlineData(new[] { "de-AT" }, "Error: unknown option de-AT")]
  public void ErrorsGoToStandardErrorWithNoReport(string[] args, string error)
  {
    var r=Program.NetEnv(args);

    Assert.Equal(error+"\n", r.Error);
    Assert.Equal("", r.Out);
  }

  [Fact]
  public void SwitchesIgnoreCaseButHelpDoesNot()
  {
    Assert.Contains("culture: de-AT", Program.NetEnv("/CI", "de-AT").Lines);
    // "/CI" works with a slash and in upper case, yet "-H" is rejected rather than treated as
    // help.
    Assert.Equal("Error at -H: unrecognized option\n", Program.NetEnv("-H").Error);
  }

  [Fact]
  public void AValueOptionTakesTheNextArgumentEvenASwitch()
  {
    // The argument after -ci is taken as its value even when it looks like a switch.
    Assert.Equal("Error: '-out' is not a valid culture\n", Program.NetEnv("-ci", "-out").Error);
  }

  [Fact]
  public void AnUnknownOptionHidesTheValueChecks()
  {
    // A parse error is reported before any value is checked, so the bad culture after it never
    // shows up.
    Assert.Equal("Error at -zz: unrecognized option\n", Program.NetEnv("-zz", "-ci", "xx-YY").Error);
  }

  [Fact]
  public void OnlyTheFirstFailingCheckIsReported()
  {
    // The culture error wins although "-out foo" comes first, so the checks do not run in argument
    // order.
    Assert.Equal("Error: 'xx' is not a valid culture\n", Program.NetEnv("-out", "foo", "-ci", "xx").Error);
  }
}
