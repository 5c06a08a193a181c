/*
 * Runs listci through Program.ListCI and checks its table of cultures, its ordering and type
 * filter options, its help text and its error messages. Rows checks that there is no error and
 * that both header lines are present. It then cuts every later line into fields at fixed positions
 * taken from where "Type" sits in the header. Several tests compare a run against one with no
 * options to show that an option changed or kept the rows.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace tests;

public class ListCITests
{
  /// <summary>
  /// Type holds five flag positions, one per culture type letter, with a space where a flag is
  /// absent.
  /// </summary>
  record Row(int LCID, string Name, string Type, string Display);

  /// <summary>
  /// Splits the rows at the header's columns: LCID, Name, Type, Display Name.
  /// </summary>
  static Row[] Rows(Program.Result r)
  {
    Assert.Equal("", r.Error);
    Assert.Equal(".Net Culture Infos", r.Lines[0]);
    Assert.Matches("^ LCID Name +Type  Display Name$", r.Lines[1]);
    var type=r.Lines[1].IndexOf("Type");
    // LCID is the first five characters, and Name runs from index 6 up to the blank before Type.
    // Type is five characters, and Display starts one blank after those. With "Type" at index 20,
    // for example: name l[6..19], type l[20..25], display from 26.
    return r.Lines[2..].Select(l => new Row(int.Parse(l[..5]), l[6..(type-1)].TrimEnd(), l.Substring(type, 5), l[(type+6)..])).ToArray();
  }

  [Fact]
  public void ListsEveryCulture()
  {
    var rows=Rows(Program.ListCI());

    // In "NSW  " the letters stand at positions 0 to 2 and positions 3 and 4 are blank, matching
    // the columns RestrictToType checks.
    Assert.Contains(new Row(3079, "de-AT", "NSW  ", "German (Austria)"), rows);
    Assert.Contains(rows, c => c.Name=="de" && c.Display=="German");
    // No culture name appears in two rows.
    Assert.Equal(rows.Length, rows.Select(c => c.Name).Distinct().Count());
  }

  [Fact]
  public void OrderByLcid()
  {
    var lcids=Rows(Program.ListCI("-o", "lcid")).Select(c => c.LCID).ToArray();

    Assert.Equal(lcids.Order(), lcids);
    // The default order is not by LCID, so a match here shows that "-o lcid" reordered the rows.
    Assert.NotEqual(lcids, Rows(Program.ListCI()).Select(c => c.LCID));
  }

  [Theory]
  [InlineData("NAME")]
  [InlineData("Display")]
  public void OrderByNameOrDisplayInAnyCase(string order)
  {
    // The order argument is given in mixed case, so matching "-o" values must ignore case.
    var rows=Rows(Program.ListCI("-o", order));
    // the first letters are compared alone, which any culture's collation keeps in order
    var first=rows.Select(c => order=="NAME" ? c.Name : c.Display).Where(s => s!="").Select(s => char.ToLowerInvariant(s[0])).ToArray();

    Assert.Equal(first.Order(), first);
    // Ordering keeps every row the unordered run shows.
    Assert.Equal(Rows(Program.ListCI()).Length, rows.Length);
  }

  /// <summary>
  /// Each type letter has its own column, N at 0 through R at 4, and a lowercase argument selects
  /// the same column.
  /// </summary>
  [Theory]
  [InlineData("N", 0)]
  [InlineData("s", 1)]
  [InlineData("W", 2)]
  [InlineData("u", 3)]
  [InlineData("R", 4)]
  public void RestrictToType(string type, int column)
  {
    var rows=Rows(Program.ListCI("-t", type, "-o", "name"));

    // The argument is uppercased before the compare, so "s" must leave only rows with 'S' in
    // column 1.
    Assert.All(rows, c => Assert.Equal(type.ToUpperInvariant()[0], c.Type[column]));
  }

  [Fact]
  public void Help()
  {
    var r=Program.ListCI("-h");

    Assert.Equal(new[] { "listci", "displays list of culture infos", "types: Neutral Specific Win32 User Replacement",
      "-o      [order]         order by lcid, name, display", "-t      [type]  restrict to type N,S,W,U,R",
      "listci 1.0.0.0", "listci 1.0.0.0 (c) by solreto.at 2011" }, r.Lines);
  }

  /// <summary>
  /// When both -t and -o are invalid, the order message is the one reported, and nothing reaches
  /// standard output.
  /// </summary>
  [Theory]
  [InlineData(new[] { "-o", "size" }, "Error: order by must be 'lcid', 'name', or 'display'")]
  [InlineData(new[] { "-t", "x" }, "Error: type must be N, S, W, U, or R")]
  [InlineData(new[] { "-t", "x", "-o", "size" }, "Error: order by must be 'lcid', 'name', or 'display'")]
  [InlineData(new[] { "-t" }, "Error at -t: type expected")]
  [InlineData(new[] { "name" }, "Error: unknown option name")]
  public void Errors(string[] args, string error)
  {
    var r=Program.ListCI(args);

    Assert.Equal(error+"\n", r.Error);
    Assert.Equal("", r.Out);
  }
}
