/*
 * Each test builds a fake fiddler.exe of 8192 random bytes, sets one byte at Offset to a mode
 * value, then runs forcecpu's entry point in-process and checks its exit code, its console text
 * and the file afterwards. The constructor makes a fresh temporary folder current and Dispose
 * undoes that, so forcecpu finds or misses "fiddler.exe" purely by that relative name.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

// Runs forcecpu's own Main in a temporary folder holding a fiddler.exe made here.
public class ForceCpuTests : IDisposable
{
    /// <summary>
    /// The only byte of the fake host that the tests set and inspect; every other byte is filler.
    /// </summary>
    const int Offset = 4120;
    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the directory before
    /// the constructor changes it.
    /// </summary>
    readonly string previous = Environment.CurrentDirectory;

    public ForceCpuTests()
    {
        Directory.CreateDirectory(folder);
        Environment.CurrentDirectory = folder;
    }

    public void Dispose()
    {
        // The directory is restored first so that the folder is no longer current when it is
        // deleted.
        Environment.CurrentDirectory = previous;
        Directory.Delete(folder, true);
    }

    static byte[] MakeHost(byte mode)
    {
        byte[] data = new byte[8192];
        // The fixed seed makes the filler the same on every run; the array is returned so a test
        // can compare the whole file after forcecpu has written it.
        new Random(1).NextBytes(data);
        data[Offset] = mode;
        File.WriteAllBytes("fiddler.exe", data);
        return data;
    }

    /// <summary>
    /// Console.Out is swapped to capture what Main prints, and the finally block restores it and
    /// sets output even when Main throws.
    /// </summary>
    static int Run(out string output, params string[] args)
    {
        TextWriter console = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        try { return (int)Assembly.Load("forcecpu").EntryPoint.Invoke(null, new object[] { args }); }
        finally { Console.SetOut(console); output = writer.ToString(); }
    }

    /// <summary>
    /// Case does not matter; mode 0x01 must give 64, 0x03 must give 32, and the other value tried,
    /// 0x07, comes back as 7, with the same number printed.
    /// </summary>
    [Theory]
    [InlineData("test", 0x01, 64)]
    [InlineData("reTEST", 0x03, 32)]
    [InlineData("Test", 0x07, 7)]
    public void TestReportsTheRunMode(string arg, byte mode, int expected)
    {
        MakeHost(mode);
        string output;
        Assert.Equal(expected, Run(out output, arg));
        Assert.Contains("Setting %ERRORLEVEL% to " + expected, output);
    }

    [Fact]
    public void X86ForcesThirtyTwoBitAndChangesNothingElse()
    {
        byte[] before = MakeHost(0x01);
        string output;
        Assert.Equal(32, Run(out output, "x86"));
        Assert.Contains("Setting MachineType to x86", output);
        // Patching the expected byte in the copy means the equality check proves that nothing else
        // in the file changed.
        before[Offset] = 0x03;
        Assert.Equal(before, File.ReadAllBytes("fiddler.exe"));
    }

    [Fact]
    public void AnyRevertsToAnyCpu()
    {
        MakeHost(0x03);
        string output;
        Assert.Equal(64, Run(out output, "ANY"));
        Assert.Contains("Reverting to AnyMachine", output);
        Assert.Equal(0x01, File.ReadAllBytes("fiddler.exe")[Offset]);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("x64")]
    public void MissingOrUnknownArgumentShowsUsage(string arg)
    {
        string output;
        // A null row stands for running with no arguments at all; "x64" stands for an argument
        // that is not recognised.
        Assert.Equal(-1, Run(out output, arg == null ? new string[0] : new[] { arg }));
        Assert.Contains("FORCECPU.EXE [test|x86|any]", output);
    }

    [Theory]
    [InlineData("test")]
    [InlineData("x86")]
    [InlineData("any")]
    public void NoHostFileIsAnError(string arg)
    {
        // MakeHost is not called, so the folder holds no fiddler.exe.
        string output;
        Assert.Equal(-1, Run(out output, arg));
        Assert.Contains("Error: ", output);
    }
}
