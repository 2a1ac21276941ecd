/*
 * Tests for the mesh commands: UV removal, extraction, transfer, texel density, joining, and
 * carrying geometry from a base to a target mesh. Each case is checked against a fresh open of the
 * same starting model. New objects are found through Scenario.Unnamed, because the commands add
 * them without a name.
 */
using Rhino.Geometry;
using Xunit;
using static chick.Tests.Scenario;

namespace chick.Tests
{
  public class MeshTests
  {
    [Fact]
    public void RemoveUVKeepsTheObjectAndItsFaces()
    {
      var s = new Scenario().Add("m", Quad(0, 0, 1, 1, uv: true));
      // Running with no lines only opens the model, which captures the id of m. The next check can
      // then show that tnRemoveUV changed the geometry in place rather than replacing the object.
      var id = s.Run()["m"].Id;
      var mesh = (Mesh)s.Run("tnRemoveUV", "m").Geo("m");
      Assert.Equal((id, 1, 0), (s["m"].Id, mesh.Faces.Count, mesh.TextureCoordinates.Count));
      Assert.Contains("Delete UV success!", s.Output);
    }

    [Fact]
    public void ExtractUVAddsTheFlatLayoutOrFailsWithoutTextureCoordinates()
    {
      // m is a 5 x 5 quad at height 3 with UVs 0..1, and plain has none.
      var s = new Scenario().Add("m", Quad(0, 0, 5, 5, 3, uv: true)).Add("plain", Quad(0, 0, 1, 1)).Run("tnExtractUV", "m");
      var flat = (Mesh)s.Unnamed.Single().Geometry;
      // The flat layout puts each UV in XY at z 0, so the third UV (1,1) becomes vertex (1,1,0).
      Assert.Equal((1, new Point3d(1, 1, 0)), (flat.Faces.Count, flat.Vertices.Point3dAt(2)));
      // This Run starts from the unchanged model, so an empty Unnamed means the failed extraction
      // added nothing.
      s.Run("tnExtractUV", "plain");
      Assert.Contains("tnExtractUV: Failure", s.Output);
      Assert.Empty(s.Unnamed);
    }

    [Fact]
    public void UVTransferCopiesCoordinatesOnlyBetweenMatchingMeshes()
    {
      // t and plain have no UVs and src does, while grid has 9 vertices and 4 faces against the 4
      // vertices and 1 face of a quad.
      var s = new Scenario().Add("t", Quad(0, 0, 1, 1)).Add("src", Quad(5, 5, 6, 6, uv: true)).Add("grid", Grid(2)).Add("plain", Quad(0, 0, 1, 1));
      Assert.Equal(4, ((Mesh)s.Run("tnUVTransfer", "t", "src").Geo("t")).TextureCoordinates.Count);
      Assert.Contains("UV transfer success!", s.Output);
      Assert.Contains("Meshes must have identical topology", s.Run("tnUVTransfer", "grid", "src").Output);
      Assert.Contains("Source mesh has no valid UVs", s.Run("tnUVTransfer", "t", "plain").Output);
      // After the failed transfer from plain, t must still have no coordinates.
      Assert.Empty(((Mesh)s.Geo("t")).TextureCoordinates);
    }

    [Fact]
    public void SetTexelDensityScalesCoordinatesAboutTheirCentreWhetherPickedBeforeOrAtThePrompt()
    {
      var s = new Scenario().Add("sq", Quad(0, 0, 1000, 1000, uv: true)).Add("plain", Quad(0, 0, 1, 1));
      // The same check runs twice: once picking the meshes at the prompt, once preselecting them
      // and pressing Enter at the prompt.
      foreach (var lines in new[] { new[] { "tnSetTexelDensity", "Area=4096", "sq plain" }, new[] { "SelName sq plain", "tnSetTexelDensity", "Area=4096", "" } })
      {
        s.Run(lines);
        Assert.Contains("2048\n", s.Output);
        // Only sq counts, because plain has no coordinates to scale.
        Assert.Contains("Set Texel Density done for 1 mesh(es).", s.Output);
        // UVs 0..1 must come out as -0.5..1.5. That is a doubled span about the centre 0.5, so
        // (0,0) becomes (-0.5,-0.5) and (1,1) becomes (1.5,1.5).
        Assert.Equal(new Point2f(-0.5f, -0.5f), ((Mesh)s.Geo("sq")).TextureCoordinates[0]);
        Assert.Equal(new Point2f(1.5f, 1.5f), ((Mesh)s.Geo("sq")).TextureCoordinates[2]);
      }
    }

    static Scenario JoinScenario()
    {
      var wall = Quad(2, 0, 3, 1);
      // Rotating -90 degrees about Y at (2,0,0) lifts corner (3,0,0) to (2,0,1). The wall stands
      // upright on B's far edge, at a right angle to B.
      wall.Transform(Transform.Rotation(-Math.PI / 2, Vector3d.YAxis, new Point3d(2, 0, 0)));
      return new Scenario().Add("A", Quad(0, 0, 1, 1)).Add("B", Quad(1, 0, 2, 1)).Add("C", wall);
    }

    [Fact]
    public void MeshJoinJoinsNeighboursWithinTheAngle()
    {
      var s = JoinScenario().Run("tnMeshJoin", "A B C");
      Assert.Contains("Joined 1 mesh groups.", s.Output);
      // At the default angle, A and B merge into A with 2 faces and B disappears, while the
      // upright wall C is left alone.
      Assert.Equal((2, null, 1), (((Mesh)s.Geo("A")).Faces.Count, s["B"], ((Mesh)s.Geo("C")).Faces.Count));
      s = JoinScenario().Run("SelName A B C", "tnMeshJoin", "Angle=100", "");
      // An angle of 100 takes in the right-angle fold, so all 3 faces end in A and A is left
      // unselected.
      Assert.Equal((3, null, null, false), (((Mesh)s.Geo("A")).Faces.Count, s["B"], s["C"], s["A"].IsSelected));
      // D lies flat on the same edge where B meets the wall, and with it no group is joined.
      s = JoinScenario().Add("D", Quad(2, 0, 3, 1)).Run("tnMeshJoin", "B C D");
      Assert.Contains("Joined 0 mesh groups.", s.Output);
    }

    [Fact]
    public void MeshSporphCarriesPointsCurvesAndMeshesFromBaseToTarget()
    {
      // Base and target are equal 4 x 4 grids, at heights 0 and 10.
      var s = new Scenario().Add("base", Grid(4)).Add("target", Grid(4, 10)).Add("p", new Point(new Point3d(1.5, 1.5, 2)))
        .Add("crv", new LineCurve(new Point3d(0.5, 0.5, 1), new Point3d(3.5, 2.5, 1))).Add("m", Quad(1, 1, 2, 2, 0.5, true));
      // The answers are, in order, the objects to carry, the base mesh, and the target mesh.
      s.Run("tnMeshSporph", "p crv m", "base", "target");
      var added = s.Unnamed.Select(o => o.Geometry).ToArray();
      // Each carried object keeps its height above the base, shifted onto the target. The point
      // goes from 2 to 12, the curve from 1 to 11, and the mesh from 0.5 to 10.5.
      Assert.Equal(new Point3d(1.5, 1.5, 12), ((Point)added[0]).Location);
      var polyline = (PolylineCurve)added[1];
      Assert.True(polyline.PointCount > 2);
      Assert.All(Enumerable.Range(0, polyline.PointCount), i => Assert.Equal(11, polyline.Point(i).Z, 9));
      var mesh = (Mesh)added[2];
      Assert.Equal((1, 4, 10.5), (mesh.Faces.Count, mesh.TextureCoordinates.Count, mesh.GetBoundingBox(true).Min.Z));
      // The 5 original objects plus the 3 added ones.
      Assert.Equal(5, s.Doc.Objects.All.Count() - 3);
    }
  }
}
