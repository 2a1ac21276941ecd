// Stand-in for Rhino: the application object, the command and plug-in base classes.
using System;
using System.IO;

namespace Rhino
{
  /// <summary>The command line: prompts and messages go to Out, answers come from In, one line each.</summary>
  public static class RhinoApp
  {
    internal static TextReader In = Console.In;
    internal static TextWriter Out = Console.Out;
    /// <summary>Writes each answer after its prompt, so that a transcript of piped input reads as typed.</summary>
    internal static bool Echo;
    /// <summary>Whether the input has ended: the last answer read was not Cancel but the end of input.</summary>
    internal static bool Ended;

    public static void WriteLine(string message) => Out.WriteLine(message);

    /// <summary>There is no window to keep alive while a command works.</summary>
    public static void Wait() { }

    /// <summary>Shows the prompt and reads one answer; null when it is Cancel or the input has ended (as Esc).</summary>
    internal static string Ask(string prompt)
    {
      Out.Write(prompt + ": ");
      string line = In.ReadLine();
      Ended = line == null;
      if (Echo || line == null) Out.WriteLine(line ?? "");
      line = line?.Trim();
      return line == null || line.Equals("Cancel", StringComparison.OrdinalIgnoreCase) ? null : line;
    }
  }
}

namespace Rhino.Commands
{
  public enum Result { Success, Cancel, Failure }

  public enum RunMode { Interactive }

  /// <summary>A command that the user runs by typing its EnglishName.</summary>
  public abstract class Command
  {
    public abstract string EnglishName { get; }

    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

    internal Result Run(RhinoDoc doc) => RunCommand(doc, RunMode.Interactive);
  }
}

namespace Rhino.PlugIns
{
  /// <summary>The class that the host creates once for each plug-in assembly it loads.</summary>
  public abstract class PlugIn { }
}
