/*
 * Reads or overwrites one byte at a fixed offset in fiddler.exe, found in the current working
 * directory, and reports the result through the exit code. Main chooses the action from the first
 * argument: a read in test mode, or a write of one of two byte values. Exit codes are 64 for the
 * value named any, 32 for x86, and -1 for a failed read or write or for bad usage.
 */
using System;
using System.IO;

namespace ForceX86
{
  class Program
  {
    /// <summary>
    /// Both the read and the write seek to this offset from the file start, so they always touch
    /// the same byte.
    /// </summary>
    const Int32 CONST_BITNESSOFFSET    = 4120;
    const Byte CONST_BITNESS_X86       = 0x03;
    const Byte CONST_BITNESS_ANY       = 0x01;

    /// <summary>
    /// A byte read is always 0 to 255, so -1 cannot clash with a real value and marks a failed
    /// open, seek or read, such as a missing file.
    /// </summary>
    private static Int32 GetCurrentBitness()
    {
      
      try
      {
        FileStream objFileStream;
        BinaryReader objBinaryReader;            
        objFileStream = new FileStream("fiddler.exe", System.IO.FileMode.Open, System.IO.FileAccess.Read);
                  
        objBinaryReader = new BinaryReader(objFileStream);
        objFileStream.Seek(CONST_BITNESSOFFSET, SeekOrigin.Begin);
        Byte val = objBinaryReader.ReadByte();
        objBinaryReader.Close();
        objFileStream.Close();
        return val;
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error: " + ex.Message);
      }

      return -1; // Couldn't read "fiddler.exe"
    }

    /// <summary>
    /// The file is opened for writing without truncation, so only the one byte changes and the rest
    /// of the file stays as it was.
    /// </summary>
    private static Boolean UpdateBitness(Byte newValue)
    {
      
      try
      {
        FileStream objFileStream;
        BinaryWriter objBinaryWriter;
                  
        objFileStream = new FileStream("fiddler.exe", System.IO.FileMode.Open, System.IO.FileAccess.Write);
                  
        objBinaryWriter = new BinaryWriter(objFileStream);
        objBinaryWriter.Seek(CONST_BITNESSOFFSET, SeekOrigin.Begin);
        objBinaryWriter.Write(newValue);
        objBinaryWriter.Close();
        objFileStream.Close();
        return true;
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error: " + ex.Message);
      }

      return false; // Failed to update Fiddler.exe.
    }

    private static void WriteBadParamMessage()
    {
      Console.WriteLine("Usage:\n\n\tFORCECPU.EXE [test|x86|any]\n");
      Console.WriteLine("For instance, to force Fiddler to run in 32bit mode, type\n\n\tforcecpu X86\n");
      Console.WriteLine("Note: You must run this tool with Administrative permissions.\n");
      Console.WriteLine("Note: This tool will invalidate the Authenticode digital signature on Fiddler.exe, which is");
      Console.WriteLine("generally harmless, but may cause firewall or antivirus alerts.");
      Console.WriteLine("\nVisit: http://www.bitness-tool.example/redir/?id=bitness to learn more.");
    }
    

    static Int32 Main(string[] args)
    {
      if (args.Length < 1)
      {
        WriteBadParamMessage();
        return -1;
      }

      // Each check is a case-insensitive substring match, taken in order, so "x86test" runs the
      // test branch.
      if (args[0].IndexOf("test", StringComparison.OrdinalIgnoreCase) > -1)
      {
        Int32 val = GetCurrentBitness();
        // Any other byte value passes through unchanged as the exit code.
        if (val == CONST_BITNESS_ANY) val = 64;
        else if (val == CONST_BITNESS_X86) val = 32;
        Console.WriteLine("Setting %ERRORLEVEL% to " + val);
        return val;
      }
      else if (args[0].IndexOf("any", StringComparison.OrdinalIgnoreCase) > -1)
      {
        Console.WriteLine("Reverting to AnyMachine");
        if (UpdateBitness(CONST_BITNESS_ANY)) return 64;
      }
      else if (args[0].IndexOf("x86", StringComparison.OrdinalIgnoreCase) > -1)
      {
        Console.WriteLine("Setting MachineType to x86");
        if (UpdateBitness(CONST_BITNESS_X86)) return 32;
      }
      else
      {
        WriteBadParamMessage();
      }
      // Reached when a write fails or the argument matches none of the three words.
      return -1;
    }
  }
}
