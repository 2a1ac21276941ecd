// Stand-in for Rhino: the host program. It loads the plug-ins beside it, opens the model named on its command
// line and answers command lines from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino
{
  public static class Host
  {
    public static void Main(string[] args) =>
      Run(args.FirstOrDefault(), Console.In, Console.Out, Console.IsInputRedirected);

    /// <summary>Runs the host on the model at path (a new empty one when null) until Exit or the end of input; Cancel ends nothing.</summary>
    public static RhinoDoc Run(string path, TextReader input, TextWriter output, bool echo = true)
    {
      CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
      (RhinoApp.In, RhinoApp.Out, RhinoApp.Echo) = (input, output, echo);
      var commands = LoadPlugIns();
      var doc = RhinoDoc.Open(path);
      RhinoApp.WriteLine($"{(path ?? "New model")}: {doc.Objects.All.Count()} object(s); {commands.Count} command(s).");
      string line;
      while ((line = RhinoApp.Ask("Command")) != null || !RhinoApp.Ended)
      {
        var words = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) continue;
        string name = words[0];
        var command = commands.FirstOrDefault(c => c.EnglishName.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (command != null)
        {
          var result = command.Run(doc);
          Input.Custom.GetObject.UnselectPostPicked();
          foreach (var obj in doc.Objects.All) obj.DiscardChanges();
          if (result != Result.Success) RhinoApp.WriteLine($"{command.EnglishName}: {result}");
        }
        else if (Is(name, "Exit")) break;
        else if (Is(name, "SelAll")) RhinoApp.WriteLine($"{doc.Objects.All.Sum(o => o.Select(true))} object(s) selected.");
        else if (Is(name, "SelNone")) doc.Objects.UnselectAll();
        else if (Is(name, "SelName")) SelName(doc, words.Skip(1));
        else if (Is(name, "What")) What(doc);
        else if (Is(name, "Save"))
        {
          string file = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : doc.Path;
          RhinoApp.WriteLine(file == null ? "Save needs a file name." : doc.Save(file) ? "Saved " + file : "Could not write " + file);
        }
        else RhinoApp.WriteLine($"Unknown command: {name}");
      }
      return doc;
    }

    static bool Is(string word, string name) => word.Equals(name, StringComparison.OrdinalIgnoreCase);

    /// <summary>Creates the PlugIn and one of each public Command of every plug-in assembly beside the host.</summary>
    static List<Command> LoadPlugIns()
    {
      var commands = new List<Command>();
      // Plug-ins are found by scanning every assembly in the host's own folder for a reference to
      // RhinoCommon and a public, non-abstract PlugIn subclass, whereas Rhino loads the plug-ins
      // that are installed or registered with it.
      foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
      {
        Assembly assembly;
        try { assembly = Assembly.Load(AssemblyName.GetAssemblyName(file)); }
        catch (BadImageFormatException) { continue; }
        if (assembly.GetReferencedAssemblies().All(a => a.Name != "RhinoCommon")) continue;
        var types = assembly.GetExportedTypes().Where(t => !t.IsAbstract).ToList();
        var plugIn = types.FirstOrDefault(t => t.IsSubclassOf(typeof(PlugIn)));
        if (plugIn == null) continue;
        // The plug-in object is only constructed here; nothing calls its OnLoad, which Rhino calls
        // when it loads a plug-in.
        Activator.CreateInstance(plugIn);
        commands.AddRange(types.Where(t => t.IsSubclassOf(typeof(Command))).Select(t => (Command)Activator.CreateInstance(t)));
      }
      return commands;
    }

    static void SelName(RhinoDoc doc, IEnumerable<string> names)
    {
      foreach (var name in names)
      {
        var obj = doc.Objects.FindByNameOrId(name);
        if (obj == null || obj.Select(true) == 0) RhinoApp.WriteLine($"No object named {name} can be selected.");
      }
    }

    static string P(Point3d p) => $"{p.X:0.####},{p.Y:0.####},{p.Z:0.####}";
    static string P(Vector3d v) => $"{v.X:0.####},{v.Y:0.####},{v.Z:0.####}";
    static string C(System.Drawing.Color c) => $"{c.R},{c.G},{c.B}";

    /// <summary>One line for each layer, material and object, then one for the active view.</summary>
    static void What(RhinoDoc doc)
    {
      foreach (var layer in doc.Layers)
        RhinoApp.WriteLine($"Layer {layer.FullPath}: index {layer.Index}, colour {C(layer.Color)}" +
          $"{(layer.IsLocked ? ", locked" : "")}{(layer.Index == doc.Layers.CurrentLayerIndex ? ", current" : "")}");
      for (int i = 0; doc.Materials.FindIndex(i) is Material m; i++)
        RhinoApp.WriteLine($"Material {m.Name}: index {m.Index}, diffuse {C(m.DiffuseColor)}");
      foreach (var obj in doc.Objects.All)
      {
        var a = obj.Committed;
        var g = obj.Geometry;
        var box = g.GetBoundingBox(true);
        string counts = g switch
        {
          Mesh mesh => $"vertices {mesh.Vertices.Count}, faces {mesh.Faces.Count}, texture coordinates {mesh.TextureCoordinates.Count}",
          Curve curve => $"points {curve.ToNurbsCurve().Points.Count}, closed {curve.IsClosed}, length {curve.GetLength():0.####}",
          SubD subd => $"faces {subd.Faces.Count}",
          Brep brep => $"faces {brep.Faces.Count}, edges {brep.Edges.Count}",
          Point point => $"at {P(point.Location)}",
          _ => ""
        };
        RhinoApp.WriteLine($"Object {(string.IsNullOrEmpty(a.Name) ? "(unnamed)" : a.Name)} {obj.Id}: {g.ObjectType}, " +
          $"layer {doc.Layers[a.LayerIndex]?.FullPath}, {a.Mode}{(obj.IsSelected ? ", selected" : "")}, " +
          $"colour {a.ColorSource} {C(a.ObjectColor)}, material {a.MaterialSource} {doc.Materials.FindIndex(a.MaterialIndex)?.Name ?? "(default)"}, " +
          $"box {P(box.Min)} to {P(box.Max)}, {counts}");
      }
      var vp = doc.Views.ActiveView.ActiveViewport;
      var cplane = vp.ConstructionPlane();
      RhinoApp.WriteLine($"View: {(vp.IsPerspectiveProjection ? "perspective" : "parallel")}, camera {P(vp.CameraLocation)}, " +
        $"direction {P(vp.CameraTarget - vp.CameraLocation)}, up {P(vp.CameraUp)}, target {P(vp.CameraTarget)}, " +
        $"cplane origin {P(cplane.Origin)} x {P(cplane.XAxis)} y {P(cplane.YAxis)}");
    }
  }
}
