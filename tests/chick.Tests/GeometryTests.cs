/*
 * Tests commands that reshape geometry or the view by running them through a Scenario with typed
 * answers, then reading back the document's objects, layers, viewport and saved file. Each test
 * builds its own Scenario, adds named objects, runs commands and looks objects up by name through
 * Geo, Named, Unnamed or the object table. Grips are typed as name:index, which
 * ObjectTable.FindByNameOrId resolves, turning the owner's grips on. Cancel cases are checked by
 * finding "name: Cancel" in the output.
 */
using Rhino.Geometry;
using Xunit;
using static chick.Tests.Scenario;

namespace chick.Tests
{
  public class GeometryTests
  {
    /// <summary>
    /// Control point locations of the NURBS form, so curves can be compared point by point.
    /// </summary>
    static Point3d[] Points(Curve c) => c.ToNurbsCurve().Points.Select(p => p.Location).ToArray();

    [Fact]
    public void ExplodeSplitsCurvesAtSharpCornersAndSubDsIntoTheirPieces()
    {
      // A 10° turn from the previous segment is not a sharp corner, but the first 90° turn is: pl
      // should split into pieces of length 10 and 20, both on layer 1.
      double bend = Math.PI / 18;
      // Two cubes in one mesh make a SubD of two separate pieces, each expected to explode into a
      // 6-face SubD.
      var two = Cube(0);
      two.Append(Cube(3));
      var s = new Scenario().Add("one", SubD.CreateFromMesh(Cube(6))).Add("two", SubD.CreateFromMesh(two)).Add("circle", new ArcCurve(new Circle(1)));
      s.Model.AllLayers.AddLayer("L", System.Drawing.Color.Red);
      s.Add("pl", new PolylineCurve(new[] {
        new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(10 + 10 * Math.Sin(bend), 10 + 10 * Math.Cos(bend), 0) }), 1);
      s.Run("tnExplode", "circle pl two one");
      Assert.Equal(6, ((SubD)s.Geo("one")).Faces.Count);
      Assert.Equal(new[] { 1, 1 }, s.Named("pl").Select(o => o.Attributes.LayerIndex));
      // Every object except "one": the circle, which Explode keeps whole at length 2π, and the
      // pieces of pl and two.
      var pieces = s.Doc.Objects.All.Where(o => o.Attributes.Name != "one").Select(o => o.Geometry).ToArray();
      Assert.Equal(new[] { 6.283185, 10.0, 20.0 }, pieces.OfType<Curve>().Select(c => Math.Round(c.GetLength(), 6)));
      Assert.Equal(new[] { 6, 6 }, pieces.OfType<SubD>().Select(d => d.Faces.Count));
    }

    [Fact]
    public void GripsToCurveSpreadsTheGripsEvenlyFromTheFirstOneAndNeedsTwo()
    {
      var s = new Scenario().Add("circle", new ArcCurve(new Circle(10)))
        .Add("crv", Curve.CreateControlPointCurve(new[] { new Point3d(12, 0, 0), new Point3d(1, 9, 0), new Point3d(-8, 1, 0), new Point3d(0, -7, 0) }, 3));
      // The grips are picked out of order, yet each grip should land on a quarter of the radius-10
      // circle in index order, starting from the circle's start point.
      s.Run("tnGripsToCurve", "crv:0 crv:2 crv:1 crv:3", "circle");
      var expected = new[] { new Point3d(10, 0, 0), new Point3d(0, 10, 0), new Point3d(-10, 0, 0), new Point3d(0, -10, 0) };
      Assert.All(Points((Curve)s.Geo("crv")).Zip(expected), p => Assert.True(p.First.DistanceTo(p.Second) < 1e-6));
      // A single grip is not enough, so the command cancels.
      Assert.Contains("tnGripsToCurve: Cancel", s.Run("tnGripsToCurve", "crv:0", "").Output);
    }

    [Fact]
    public void GripsToCurveOnAnOpenCurvePutsGripsOnBothEnds()
    {
      var s = new Scenario().Add("line", new LineCurve(new Point3d(0, 0, 0), new Point3d(30, 0, 0)))
        .Add("crv", Curve.CreateControlPointCurve(new[] { new Point3d(1, 1, 0), new Point3d(5, 1, 0), new Point3d(25, 1, 0) }, 2));
      // On an open target the ends are used: three grips on a line of length 30 land at 0, 15 and
      // 30.
      s.Run("tnGripsToCurve", "crv:0 crv:1 crv:2", "line");
      Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(15, 0, 0), new Point3d(30, 0, 0) }, Points((Curve)s.Geo("crv")));
    }

    [Fact]
    public void SubDSmoothAddsTheSubdividedSubDOrMeshAtTheTypedOrPointedLevel()
    {
      var s = new Scenario().View(new Point3d(0, 0, 100), -Vector3d.ZAxis, Vector3d.YAxis, false);
      s.Model.AllLayers.AddLayer("L", System.Drawing.Color.Red);
      s.Add("box", SubD.CreateFromMesh(Cube(0)), 1);
      // Level 1 adds a copy with 6 × 4 = 24 faces and leaves the box's 6.
      s.Run("tnSubDSmooth", "box", "Output=SubD", "1");
      Assert.Equal((6, 24), (((SubD)s.Geo("box")).Faces.Count, ((SubD)s.Unnamed[0].Geometry).Faces.Count));
      // The pointed answer here gives 96 = 6 × 4² faces.
      s.Run("tnSubDSmooth", "box", "Output=SubD", "600.5,0.5,0.5");
      Assert.Equal(96, ((SubD)s.Unnamed[0].Geometry).Faces.Count);
      // With Copy=No the mesh replaces the box in place and keeps its layer 1.
      s.Run("tnSubDSmooth", "box", "Output=Mesh", "Copy=No", "0.5,0.5");
      Assert.Equal((1, 6), (s["box"].Attributes.LayerIndex, ((Mesh)s.Geo("box")).Faces.Count));
      Assert.Contains("tnSubDSmooth: Cancel", s.Run("tnSubDSmooth", "box", "Cancel").Output);
    }

    [Fact]
    public void SnapMoveMovesOrCopiesByTheSnappedVectorAndNeedsASelection()
    {
      // The move vector snaps to hundreds: 149,260,5 moves the quad's centre from the origin to
      // 100,300,0.
      var s = new Scenario().Add("q", Quad(-1, -1, 1, 1)).Run("SelName q", "tnSnapMove", "149,260,5");
      Assert.Equal(new Point3d(100, 300, 0), s.Geo("q").GetBoundingBox(true).Center);
      s.Run("SelName q", "tnSnapMove", "Copy=On", "149,260,5");
      var copy = s.Doc.Objects.All.Last();
      Assert.Equal((Point3d.Origin, new Point3d(100, 300, 0), "q"), (s.Geo("q").GetBoundingBox(true).Center, copy.Geometry.GetBoundingBox(true).Center, copy.Attributes.Name));
      Assert.Contains("Was not objects selected. Cancel!", s.Run("tnSnapMove").Output);
      s = new Scenario().View(new Point3d(0, -100, 0), Vector3d.YAxis, Vector3d.ZAxis, true).Add("q", Quad(-1, -1, 1, 1));
      // In the front view the typed point's depth is dropped: 149,50,260 moves the centre to
      // 100,0,300.
      s.Run("tnOrthoView", "SelName q", "tnSnapMove", "149,50,260");
      Assert.Equal(new Point3d(100, 0, 300), s.Geo("q").GetBoundingBox(true).Center);
    }
  
    /// <summary>
    /// Unit vector rounded to 6 places; adding 0 turns -0 into 0 so the strings compare.
    /// </summary>
    static string V(Vector3d v) => string.Join(",", new[] { v.X, v.Y, v.Z }.Select(x => Math.Round(x / v.Length, 6) + 0));

    static string Camera(Rhino.DocObjects.ViewportInfo vp) =>
      $"{(vp.IsPerspectiveProjection ? "perspective" : "parallel")} {V(vp.CameraDirection)} up {V(vp.CameraUp)}";

    [Fact]
    public void OrthoViewTurnsPerspectiveIntoTheNearestStraightParallelViewAndBack()
    {
      var s = new Scenario().View(new Point3d(0, 0, 100), -Vector3d.ZAxis, Vector3d.YAxis, true).Run("tnOrthoView");
      Assert.Equal("parallel 0,0,-1 up 0,1,0", Camera(s.Doc.Model.AllViews[0].Viewport));
      Assert.Equal(Plane.WorldXY, s.Doc.Views.ActiveView.ActiveViewport.ConstructionPlane());
      string path = Path.GetTempFileName();
      // The saved file is read back to check that the changed view is the one written.
      s = new Scenario().View(new Point3d(0, -100, 0), Vector3d.YAxis, Vector3d.ZAxis, true).Run("tnOrthoView", "Save " + path);
      Assert.Equal(Plane.WorldZX.ZAxis, -s.Doc.Views.ActiveView.ActiveViewport.ConstructionPlane().ZAxis);
      Assert.Equal("parallel 0,1,0 up 0,0,1", Camera(Rhino.FileIO.File3dm.Read(path).AllViews[0].Viewport));
      // An already parallel view turns back into perspective with a 50 mm lens.
      s = new Scenario().View(new Point3d(0, 0, 100), -Vector3d.ZAxis, Vector3d.YAxis, false).Run("tnOrthoView");
      Assert.Equal((true, 50), (s.Doc.Model.AllViews[0].Viewport.IsPerspectiveProjection, Math.Round(s.Doc.Model.AllViews[0].Viewport.Camera35mmLensLength)));
    }
  }
}
