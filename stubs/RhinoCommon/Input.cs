// Stand-in for Rhino: the command-line getters. Each asks on the command line (RhinoApp) and parses one answer a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Input
{
  public enum GetResult { Cancel, Nothing, Option, Number, Point, Object }

  public static class RhinoGet
  {
    public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
    {
      using var go = new GetObject { GeometryFilter = filter };
      go.SetCommandPrompt(prompt);
      rhObject = go.Get() == GetResult.Object ? go.Object(0) : null;
      return go.CommandResult();
    }
  }
}

namespace Rhino.Input.Custom
{
  /// <summary>A command-line option: Name=Value sets it. Index is the number that the AddOption call returned.</summary>
  public class CommandLineOption
  {
    internal Func<string, bool> Set;
    internal Func<string> Value;

    public int Index { get; internal set; }
    public string EnglishName { get; internal set; }
    public int CurrentListOptionIndex { get; internal set; }
  }

  public class OptionToggle
  {
    internal readonly string Off, On;

    public OptionToggle(bool initialValue, string offValue, string onValue) => (CurrentValue, Off, On) = (initialValue, offValue, onValue);

    public bool CurrentValue { get; set; }
  }

  public class OptionDouble
  {
    internal readonly double Lower, Upper;

    public OptionDouble(double initialValue, double lowerLimit, double upperLimit) => (CurrentValue, Lower, Upper) = (initialValue, lowerLimit, upperLimit);

    public double CurrentValue { get; set; }
  }

  public class OptionInteger
  {
    internal readonly int Lower, Upper;

    public OptionInteger(int initialValue, int lowerLimit, int upperLimit) => (CurrentValue, Lower, Upper) = (initialValue, lowerLimit, upperLimit);

    public int CurrentValue { get; set; }
  }

  public abstract class GetBaseClass : IDisposable
  {
    readonly List<CommandLineOption> options = new List<CommandLineOption>();
    string prompt = "";
    double? defaultNumber;
    CommandLineOption option;
    protected double number;
    protected bool acceptNumber, acceptZero, acceptNothing;

    public void SetCommandPrompt(string prompt) => this.prompt = prompt;
    public void SetDefaultNumber(double defaultNumber) => this.defaultNumber = defaultNumber;
    public void SetDefaultInteger(int defaultValue) => defaultNumber = defaultValue;
    public void AcceptNumber(bool enable, bool acceptZero) => (acceptNumber, this.acceptZero) = (enable, acceptZero);
    public void AcceptNothing(bool enable) => acceptNothing = enable;
    public double Number() => number;
    public CommandLineOption Option() => option;
    public void Dispose() { }

    int AddOption(string englishName, Func<string, bool> set, Func<string> value, int listIndex = 0)
    {
      options.Add(new CommandLineOption
      {
        Index = options.Count + 1, EnglishName = englishName, Set = set, Value = value, CurrentListOptionIndex = listIndex
      });
      return options.Count;
    }

    public int AddOptionToggle(string englishName, ref OptionToggle toggleValue)
    {
      var t = toggleValue;
      return AddOption(englishName, v =>
      {
        bool on = v.Equals(t.On, StringComparison.OrdinalIgnoreCase), off = v.Equals(t.Off, StringComparison.OrdinalIgnoreCase);
        if (on || off) t.CurrentValue = on;
        return on || off;
      }, () => t.CurrentValue ? t.On : t.Off);
    }

    public int AddOptionDouble(string englishName, ref OptionDouble numberValue)
    {
      var d = numberValue;
      return AddOption(englishName, v =>
      {
        bool ok = ParseNumber(v, out double x) && x >= d.Lower && x <= d.Upper;
        if (ok) d.CurrentValue = x;
        return ok;
      }, () => Format(d.CurrentValue));
    }

    public int AddOptionInteger(string englishName, ref OptionInteger intValue)
    {
      var n = intValue;
      return AddOption(englishName, v =>
      {
        bool ok = int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int x) && x >= n.Lower && x <= n.Upper;
        if (ok) n.CurrentValue = x;
        return ok;
      }, () => n.CurrentValue.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>A list option whose values are the enum's names; CurrentListOptionIndex is the chosen name's position.</summary>
    public int AddOptionEnumList<T>(string englishName, T defaultValue) where T : struct, Enum
    {
      var names = Enum.GetNames<T>();
      int index = options.Count;
      return AddOption(englishName, v =>
      {
        int i = Array.FindIndex(names, name => name.Equals(v, StringComparison.OrdinalIgnoreCase));
        if (i >= 0) options[index].CurrentListOptionIndex = i;
        return i >= 0;
      }, () => names[options[index].CurrentListOptionIndex], Array.IndexOf(names, defaultValue.ToString()));
    }

    internal static bool ParseNumber(string text, out double value) =>
      double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    internal static string Format(double value) => value.ToString("0.######", CultureInfo.InvariantCulture);

    /// <summary>
    /// Asks until an answer is taken: Name=Value sets an option (GetResult.Option); any other line goes to
    /// answer, which returns null to ask again. Cancel or the end of input gives GetResult.Cancel.
    /// </summary>
    internal GetResult Ask(Func<string, GetResult?> answer)
    {
      option = null;
      string text = prompt + (defaultNumber.HasValue ? " <" + Format(defaultNumber.Value) + ">" : "")
        + (options.Count > 0 ? " ( " + string.Join(" ", options.Select(o => o.EnglishName + "=" + o.Value())) + " )" : "");
      while (true)
      {
        string line = RhinoApp.Ask(text);
        if (line == null) return GetResult.Cancel;
        int eq = line.IndexOf('=');
        var named = eq > 0 ? options.FirstOrDefault(o => o.EnglishName.Equals(line.Substring(0, eq).Trim(), StringComparison.OrdinalIgnoreCase)) : null;
        if (named != null)
        {
          if (named.Set(line.Substring(eq + 1).Trim()))
          {
            option = named;
            return GetResult.Option;
          }
          RhinoApp.WriteLine("Invalid value for " + named.EnglishName + ".");
          continue;
        }
        if (line.Length == 0 && defaultNumber.HasValue && !acceptNothing)
        {
          number = defaultNumber.Value;
          return GetResult.Number;
        }
        var result = answer(line);
        if (result.HasValue) return result.Value;
      }
    }
  }

  public class GetNumber : GetBaseClass
  {
    public GetResult Get() => Ask(line =>
    {
      if (ParseNumber(line, out number)) return GetResult.Number;
      RhinoApp.WriteLine("A number is needed.");
      return null;
    });
  }

  public class GetInteger : GetBaseClass
  {
    public new int Number() => (int)number;

    public GetResult Get() => Ask(line =>
    {
      if (int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
      {
        number = n;
        return GetResult.Number;
      }
      RhinoApp.WriteLine("A whole number is needed.");
      return null;
    });
  }

  public class GetPointDrawEventArgs : EventArgs
  {
    internal GetPointDrawEventArgs(Point3d point, RhinoViewport viewport)
    {
      CurrentPoint = point;
      Viewport = viewport;
    }

    public Point3d CurrentPoint { get; }
    public RhinoViewport Viewport { get; }
    public DisplayPipeline Display { get; } = new DisplayPipeline();
  }

  /// <summary>
  /// Takes x,y,z or x,y as a point; a plain number when AcceptNumber (0 is the point 0,0,0 unless acceptZero);
  /// an empty line as Nothing when AcceptNothing.
  /// </summary>
  public class GetPoint : GetBaseClass
  {
    Point3d point;

    /// <summary>Raised once with the typed point, as the mouse reaching it would, before Get returns it.</summary>
    public event EventHandler<GetPointDrawEventArgs> DynamicDraw;

    public bool FullFrameRedrawDuringGet { get; set; }

    /// <summary>There is no screen to draw the rubber-band line on.</summary>
    public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar) { }

    public Point3d Point() => point;

    public GetResult Get() => Ask(line =>
    {
      if (line.Length == 0) return acceptNothing ? GetResult.Nothing : null;
      var parts = line.Split(',');
      var values = new double[3];
      if (parts.Length == 1 && acceptNumber && ParseNumber(line, out number))
      {
        if (number != 0 || acceptZero) return GetResult.Number;
        parts = new[] { "0", "0" };
      }
      if (parts.Length is 2 or 3 && parts.Select((p, i) => ParseNumber(p, out values[i])).All(ok => ok))
      {
        point = new Point3d(values[0], values[1], values[2]);
        DynamicDraw?.Invoke(this, new GetPointDrawEventArgs(point, RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport));
        return GetResult.Point;
      }
      RhinoApp.WriteLine("A point (x,y,z) is needed.");
      return null;
    });
  }

  /// <summary>
  /// Picks objects typed by name or id (grips as name:index), those that GeometryFilter accepts and that are
  /// neither hidden nor locked, nor on a hidden or locked layer. With pre-selection on, the selected objects
  /// that fit answer the first call, those picked at an earlier prompt of the command too; when they do not,
  /// picking at the prompt first unselects those selected before the command (unless DeselectAllBeforePostSelect
  /// is false).
  /// </summary>
  public class GetObject : GetBaseClass
  {
    List<ObjRef> picked = new List<ObjRef>();
    GetResult result = GetResult.Cancel;
    bool preSelect = true, clearOnEntry = true, unselectOnExit = true, asked;
    /// <summary>The objects picked at a prompt during this command, and whether to unselect each when it ends.</summary>
    static readonly Dictionary<RhinoObject, bool> postPicked = new Dictionary<RhinoObject, bool>();

    public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
    public bool SubObjectSelect { get; set; } = true;
    public bool GroupSelect { get; set; }
    public bool AlreadySelectedObjectSelect { get; set; }
    public bool DeselectAllBeforePostSelect { get; set; } = true;
    public bool ObjectsWerePreselected { get; private set; }
    public int ObjectCount => picked.Count;

    public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) => preSelect = enable;
    public void DisablePreSelect() => preSelect = false;

    /// <summary>With false, the next call keeps what was picked, and an empty line ends it with those objects.</summary>
    public void EnableClearObjectsOnEntry(bool enable) => clearOnEntry = enable;

    /// <summary>Objects picked at the prompt are unselected when the command ends, unless this is turned off.</summary>
    public void EnableUnselectObjectsOnExit(bool enable) => unselectOnExit = enable;

    /// <summary>Called by the host when a command ends.</summary>
    internal static void UnselectPostPicked()
    {
      foreach (var obj in postPicked.Where(p => p.Value).Select(p => p.Key)) obj.Select(false);
      postPicked.Clear();
    }

    public ObjRef Object(int index) => picked[index];
    public ObjRef[] Objects() => picked.ToArray();
    public Result CommandResult() => result == GetResult.Object ? Result.Success : Result.Cancel;

    public GetResult Get() => GetMultiple(1, 1);

    public GetResult GetMultiple(int minimumNumber, int maximumNumber)
    {
      var doc = RhinoDoc.ActiveDoc;
      bool first = !asked;
      asked = true;
      ObjectsWerePreselected = false;
      if (clearOnEntry) picked.Clear();
      int min = Math.Max(1, minimumNumber);
      if (preSelect && first)
      {
        var selected = doc.Objects.GetSelectedObjects(false, false).Where(Accepts).ToList();
        if (selected.Count >= min && (maximumNumber <= 0 || selected.Count <= maximumNumber))
        {
          picked = selected.Select(o => new ObjRef(o)).ToList();
          ObjectsWerePreselected = true;
          return result = GetResult.Object;
        }
      }
      return result = Ask(line =>
      {
        if (line.Length == 0) return picked.Count >= min ? GetResult.Object : GetResult.Cancel;
        if (DeselectAllBeforePostSelect)
          foreach (var o in doc.Objects.GetSelectedObjects(false, false).Where(o => !postPicked.ContainsKey(o))) o.Select(false);
        foreach (var name in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
        {
          var obj = doc.Objects.FindByNameOrId(name);
          if (obj == null || !Accepts(obj))
          {
            RhinoApp.WriteLine(name + " is not an object that can be picked here.");
            continue;
          }
          var members = new List<RhinoObject> { obj };
          var groups = GroupSelect ? obj.Committed.GetGroupList() : null;
          if (groups != null)
            members.AddRange(doc.Objects.All.Where(o => o != obj && Accepts(o) && o.Committed.GetGroupList()?.Intersect(groups).Any() == true));
          foreach (var o in members.Where(o => picked.All(p => p.ObjectId != o.Id)))
          {
            if (maximumNumber > 0 && picked.Count >= maximumNumber) break;
            picked.Add(new ObjRef(o));
            o.Select(true);
            postPicked[o] = unselectOnExit;
          }
        }
        return picked.Count >= min ? GetResult.Object : null;
      });
    }

    bool Accepts(RhinoObject obj) =>
      obj.Mode == ObjectMode.Normal && obj.IsOfType(GeometryFilter);
  }
}
