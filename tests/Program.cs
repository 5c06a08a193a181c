/*
 * Finds the repository root by walking up from the test binaries, builds the path to a program's
 * exe for the test build's configuration, and starts it under mono with all three streams
 * redirected. Each run writes the given bytes to standard input, then closes it. It collects
 * standard output as raw bytes and standard error as text. Result keeps the output both as bytes
 * and decoded as UTF-8, so encoding tests can inspect the exact bytes.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace tests;

/// <summary>
/// Starts a built program under mono the way a user does and collects what it writes.
/// </summary>
static class Program
{
  internal record Result(byte[] OutBytes, string Out, string Error)
  {
    /// <summary>
    /// Carriage returns and empty entries are dropped, so "a\r\n\r\nb\r\n" gives ["a","b"] and
    /// blank output lines never show up.
    /// </summary>
    internal string[] Lines => Out.Replace("\r", "").Split('\n', StringSplitOptions.RemoveEmptyEntries);
  }

  /// <summary>
  /// Taken from the test assembly, so a Debug test run starts the exe under bin/Debug and a Release
  /// run the one under bin/Release.
  /// </summary>
  static readonly string Configuration=typeof(Program).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()!.Configuration;

  static string Root()
  {
    // Climbs parent folders until one holds 001_common; with none found, Parent becomes null at
    // the root and the loop throws.
    var dir=new DirectoryInfo(AppContext.BaseDirectory);
    while (!Directory.Exists(Path.Combine(dir.FullName, "001_common"))) dir=dir.Parent!;
    return dir.FullName;
  }

  internal static Result NetEnv(params string[] args) => Run("001_common", "netenv", Array.Empty<byte>(), args);

  internal static Result Uniq(string input, params string[] args) => Run("002_common", "uniq", Encoding.UTF8.GetBytes(input), args);

  internal static Result Uniq(byte[] input, params string[] args) => Run("002_common", "uniq", input, args);

  internal static Result ListCI(params string[] args) => Run("003_common", "listci", Array.Empty<byte>(), args);

  static Result Run(string folder, string name, byte[] input, string[] args)
  {
    var start=new ProcessStartInfo("mono") { RedirectStandardInput=true, RedirectStandardOutput=true, RedirectStandardError=true };
    // The exe path is Root/folder/bin/Configuration/net48/name.exe.
    start.ArgumentList.Add(Path.Combine(Root(), folder, "bin", Configuration, "net48", name+".exe"));
    foreach (var arg in args) start.ArgumentList.Add(arg);

    using var process=Process.Start(start)!;
    var output=new MemoryStream();
    // Both output streams are read before input is written, so a child that fills a pipe cannot
    // stall while the test writes or waits.
    var copy=process.StandardOutput.BaseStream.CopyToAsync(output);
    var error=process.StandardError.ReadToEndAsync();
    process.StandardInput.BaseStream.Write(input);
    // Closing standard input ends the input, so a program that reads to the end can finish.
    process.StandardInput.Close();
    process.WaitForExit();
    // WaitForExit comes first, then the copy is awaited, so every output byte is in the buffer
    // before it is read.
    copy.Wait();

    var bytes=output.ToArray();
    // Out assumes UTF-8; tests of other output encodings use OutBytes.
    return new Result(bytes, Encoding.UTF8.GetString(bytes), error.Result);
  }
}
