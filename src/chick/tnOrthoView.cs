/*
 * Toggles the active viewport: a perspective view becomes a parallel view squared to the nearest
 * of twelve axis-aligned planes, and any other view becomes a perspective view with a 50 mm lens
 * and the World XY construction plane.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace chick
{
  public class tnOrthoView : Command
  {
    public tnOrthoView()
    {
      Instance = this;
    }

    public static tnOrthoView Instance { get; private set; }

    public override string EnglishName => "tnOrthoView";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var vp = doc.Views.ActiveView.ActiveViewport;
      if (vp.IsPerspectiveProjection)
      {
        var camPos = vp.CameraLocation;
        var camTarget = vp.CameraTarget;
        var diff = camTarget - camPos;
        diff.Unitize();
        var allPlanes = new List<Plane>()
        {
          new Plane(Point3d.Origin, -Vector3d.YAxis,  Vector3d.ZAxis),
          new Plane(Point3d.Origin, -Vector3d.XAxis,  Vector3d.ZAxis),
          new Plane(Point3d.Origin,  Vector3d.XAxis,  Vector3d.ZAxis),
          Plane.WorldYZ, Plane.WorldXY,
          new Plane(Point3d.Origin, -Vector3d.XAxis, -Vector3d.YAxis),
          new Plane(Point3d.Origin,  Vector3d.YAxis, -Vector3d.XAxis),
          new Plane(Point3d.Origin, -Vector3d.YAxis,  Vector3d.XAxis),
          new Plane(Point3d.Origin,  Vector3d.YAxis,  Vector3d.XAxis),
          new Plane(Point3d.Origin, -Vector3d.YAxis, -Vector3d.XAxis),
          new Plane(Point3d.Origin,  Vector3d.XAxis, -Vector3d.YAxis),
          new Plane(Point3d.Origin, -Vector3d.XAxis,  Vector3d.YAxis)
        };

        // The first key picks the planes whose normal points most toward the camera (-diff runs
        // from target to camera). Several planes share each normal, e.g. four face +Z, so the
        // second key picks the one whose Y axis best matches the current camera up.
        var nearestPlane = allPlanes.OrderByDescending(p => Vector3d.Multiply(-diff, p.ZAxis))
                                    .ThenByDescending(p => Vector3d.Multiply(vp.CameraUp, p.YAxis))
                                    .First();

        // The camera then looks along the negative plane normal with the plane's Y as up, and the
        // old target is restored as the camera target.
        vp.ChangeToParallelProjection(false);
        vp.SetCameraDirection(-nearestPlane.ZAxis, true);
        vp.CameraUp = nearestPlane.YAxis;
        vp.SetConstructionPlane(nearestPlane);
        vp.SetCameraTarget(camTarget, true);
      }
      else
      {
        vp.ChangeToPerspectiveProjection(true, 50);
        vp.SetConstructionPlane(Plane.WorldXY);
      }
      doc.Views.Redraw();
      return Result.Success;
    }
  }
}
