// Stand-in for Rhino: dialogs asked on the command line, the status bar, application settings and the display.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.UI
{
  public static class Dialogs
  {
    /// <summary>Takes r,g,b; false on Cancel.</summary>
    public static bool ShowColorDialog(ref Color color)
    {
      while (true)
      {
        string line = RhinoApp.Ask($"Color <{color.R},{color.G},{color.B}>");
        if (line == null) return false;
        var rgb = line.Split(',').Select(p => byte.TryParse(p.Trim(), out byte b) ? b : (int?)null).ToArray();
        if (rgb.Length == 3 && rgb.All(c => c.HasValue))
        {
          color = Color.FromArgb(rgb[0].Value, rgb[1].Value, rgb[2].Value);
          return true;
        }
        RhinoApp.WriteLine("A colour as r,g,b is needed.");
      }
    }

    /// <summary>Lists the items numbered and takes the numbers to check (an empty line checks none); null on Cancel.</summary>
    public static bool[] ShowCheckListBox(string title, string message, IList items, IList<bool> checkState)
    {
      RhinoApp.WriteLine(title + ": " + message);
      for (int i = 0; i < items.Count; i++) RhinoApp.WriteLine($"  {i + 1}. [{(checkState[i] ? "x" : " ")}] {items[i]}");
      while (true)
      {
        string line = RhinoApp.Ask("Numbers to check");
        if (line == null) return null;
        var numbers = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
          .Select(p => int.TryParse(p, out int n) && n >= 1 && n <= items.Count ? n : 0).ToList();
        if (numbers.All(n => n > 0)) return Enumerable.Range(1, items.Count).Select(numbers.Contains).ToArray();
        RhinoApp.WriteLine($"Numbers from 1 to {items.Count} are needed.");
      }
    }

    /// <summary>Takes one item by its number or its text; null on Cancel.</summary>
    public static object ShowListBox(string title, string message, IList items)
    {
      RhinoApp.WriteLine(title + ": " + message);
      for (int i = 0; i < items.Count; i++) RhinoApp.WriteLine($"  {i + 1}. {items[i]}");
      while (true)
      {
        string line = RhinoApp.Ask("Item");
        if (line == null) return null;
        int index = int.TryParse(line, out int n) ? n - 1
          : items.Cast<object>().ToList().FindIndex(item => string.Equals(item?.ToString(), line, StringComparison.OrdinalIgnoreCase));
        if (index >= 0 && index < items.Count) return items[index];
        RhinoApp.WriteLine("An item's number or text is needed.");
      }
    }

    /// <summary>Takes the text; an empty line keeps the default. False on Cancel.</summary>
    public static bool ShowEditBox(string title, string message, string defaultText, bool multiline, out string text)
    {
      text = RhinoApp.Ask($"{title}: {message} <{defaultText}>");
      if (text == null) return false;
      if (text.Length == 0) text = defaultText;
      return true;
    }
  }

  /// <summary>There is no status bar: the progress meter shows nothing.</summary>
  public static class StatusBar
  {
    public static void ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete) { }
    public static void UpdateProgressMeter(int position, bool absolute) { }
    public static void HideProgressMeter() { }
  }
}

namespace Rhino.ApplicationSettings
{
  /// <summary>Rhino's default feedback colour.</summary>
  public static class AppearanceSettings
  {
    public static Color FeedbackColor { get; set; } = Color.Black;
  }
}

namespace Rhino.Display
{
  /// <summary>There is no screen: drawing draws nothing.</summary>
  public class DisplayPipeline
  {
    public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) { }
  }

  public class RhinoView
  {
    internal RhinoView(RhinoViewport viewport) => ActiveViewport = viewport;

    public RhinoViewport ActiveViewport { get; }
  }

  /// <summary>The model's first view (a Rhino3dm ViewportInfo) on a fixed screen port of 1000 x 1000 pixels, with its construction plane.</summary>
  public class RhinoViewport
  {
    readonly DocObjects.ViewportInfo info;
    Plane constructionPlane = Plane.WorldXY;

    internal RhinoViewport(DocObjects.ViewportInfo info)
    {
      this.info = info;
      info.ScreenPort = new Rectangle(0, 0, 1000, 1000);
    }

    public bool IsPerspectiveProjection => info.IsPerspectiveProjection;
    public Point3d CameraLocation => info.CameraLocation;
    public Point3d CameraTarget => info.TargetPoint;

    public Vector3d CameraUp
    {
      get => info.CameraUp;
      set => info.SetCameraUp(value);
    }

    double TargetDistance => CameraLocation.DistanceTo(CameraTarget);

    public bool SetCameraDirection(Vector3d cameraDirection, bool updateTargetLocation)
    {
      double distance = TargetDistance;
      if (!info.SetCameraDirection(cameraDirection)) return false;
      var direction = info.CameraDirection;
      direction.Unitize();
      if (updateTargetLocation) info.TargetPoint = CameraLocation + direction * distance;
      return true;
    }

    /// <summary>With updateCameraLocation the camera moves, keeping its direction and distance, to look at the target.</summary>
    public void SetCameraTarget(Point3d targetLocation, bool updateCameraLocation)
    {
      if (updateCameraLocation)
      {
        var direction = info.CameraDirection;
        direction.Unitize();
        info.SetCameraLocation(targetLocation - direction * TargetDistance);
      }
      info.TargetPoint = targetLocation;
    }

    public bool ChangeToParallelProjection(bool symmetricFrustum) => info.ChangeToParallelProjection(symmetricFrustum);

    public bool ChangeToPerspectiveProjection(bool symmetricFrustum, double lensLength) =>
      info.ChangeToPerspectiveProjection(TargetDistance, symmetricFrustum, lensLength);

    public Plane ConstructionPlane() => constructionPlane;
    public void SetConstructionPlane(Plane plane) => constructionPlane = plane;

    public Point2d WorldToClient(Point3d worldPoint)
    {
      var screen = info.GetXform(DocObjects.CoordinateSystem.World, DocObjects.CoordinateSystem.Screen) * worldPoint;
      return new Point2d(screen.X, screen.Y);
    }
  }
}
