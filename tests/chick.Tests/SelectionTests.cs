/*
 * Tests for the selection, visibility, attribute-swap, colouring and selection-filter commands.
 * Every Run replays the Scenario's starting model, so tests that need earlier steps type them
 * again within the same Run. Selected and Colour read the document left by the latest Run. Mode,
 * layer and colour asserts check what each command leaves behind.
 */
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using static chick.Tests.Scenario;

namespace chick.Tests
{
  public class SelectionTests
  {
    [Fact]
    public void LockLocksTheSelectionAndUnlocksAllWhenNothingIsSelected()
    {
      var s = new Scenario().Add("a", Quad(0, 0, 1, 1)).Add("b", Quad(2, 0, 3, 1)).Add("c", Quad(4, 0, 5, 1));
      s.Run("SelName a b", "tnLock");
      Assert.Equal(ObjectMode.Locked, s["a"].Attributes.Mode);
      Assert.Equal(ObjectMode.Locked, s["b"].Attributes.Mode);
      Assert.Equal(ObjectMode.Normal, s["c"].Attributes.Mode);
      // After the first tnLock, a is locked and nothing stays selected, so the second tnLock
      // unlocks every locked object, here just a.
      s.Run("SelName a", "tnLock", "tnLock");
      Assert.Contains("Unlocking 1 object(s)", s.Output);
      Assert.Equal(ObjectMode.Normal, s["a"].Attributes.Mode);
    }

    [Fact]
    public void IsolateShowHidesAllButTheSelectionThenShowsAllButLeavesLockedObjects()
    {
      var s = new Scenario().Add("a", Quad(0, 0, 1, 1)).Add("b", Quad(2, 0, 3, 1)).Add("c", Quad(4, 0, 5, 1)).Add("d", Quad(6, 0, 7, 1));
      // d is locked before b is isolated, so a and c are hidden while d stays locked rather than
      // hidden.
      s.Run("SelName d", "tnLock", "SelName b", "tnIsolateShow");
      Assert.Equal(new[] { ObjectMode.Hidden, ObjectMode.Normal, ObjectMode.Hidden, ObjectMode.Locked },
        new[] { "a", "b", "c", "d" }.Select(n => s[n].Attributes.Mode));
      // The whole sequence is typed again because this Run starts from the unlocked model. A
      // second tnIsolateShow shows a and c again but leaves d locked.
      s.Run("SelName d", "tnLock", "SelName b", "tnIsolateShow", "tnIsolateShow");
      Assert.Equal(new[] { ObjectMode.Normal, ObjectMode.Normal, ObjectMode.Normal, ObjectMode.Locked },
        new[] { "a", "b", "c", "d" }.Select(n => s[n].Attributes.Mode));
    }

    [Fact]
    public void SwapAttributesExchangesAttributesButNotGeometry()
    {
      var s = new Scenario();
      s.Model.AllLayers.AddLayer("L", Color.Red);
      s.Add("a", Quad(0, 0, 1, 1)).Add("b", Quad(5, 5, 6, 6), 1).Run("tnSwapAttributes", "a", "b");
      // Names are swapped along with the rest of the attributes. The object now called b still has
      // a's geometry at x 0, but it carries layer 1.
      var (first, second) = (s.Named("b")[0], s.Named("a")[0]);
      Assert.Equal((1, 0), (first.Attributes.LayerIndex, second.Attributes.LayerIndex));
      Assert.Equal(0, first.Geometry.GetBoundingBox(true).Min.X);
    }
  
    /// <summary>
    /// Colour is Empty unless the colour comes from the object itself, so a by-layer colour reads
    /// as unset.
    /// </summary>
    static Color Colour(Scenario s, string name) => s[name].Attributes.ColorSource == ObjectColorSource.ColorFromObject
      ? s[name].Attributes.ObjectColor : Color.Empty;

    [Fact]
    public void ColorObjectsWritesObjectColoursByEachOption()
    {
      var s = new Scenario();
      s.Model.AllLayers.AddLayer("L", Color.FromArgb(1, 2, 3));
      // a has area 10800 and b has area 3000. src has no object colour and is shown with layer L's
      // colour (1,2,3).
      s.Add("a", Quad(0, 0, 90, 120)).Add("b", Quad(0, 0, 300, 10)).Add("src", Quad(0, 0, 1, 1), 1);
      s.Run("tnColorObjects", "Option=Pick", "a b", "10,20,30");
      Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), Colour(s, "b").ToArgb());
      // Cancelling the colour prompt leaves a without an object colour.
      s.Run("tnColorObjects", "Option=Pick", "a", "Cancel");
      Assert.Equal(Color.Empty, Colour(s, "a"));
      // FromObject copies the colour src is shown with, which is its layer's colour.
      s.Run("tnColorObjects", "Option=FromObject", "a b", "src");
      Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), Colour(s, "a").ToArgb());
      s.Run("tnColorObjects", "Option=FromObject", "b", "src");
      Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), Colour(s, "b").ToArgb());
      s.Run("tnColorObjects", "Option=ByArea", "a b");
      // By area, the larger a is expected to get (127,128,128) and the smaller b pure red.
      Assert.Equal((127, 128, 128, 255, 0, 0), (Colour(s, "a").R, Colour(s, "a").G, Colour(s, "a").B, Colour(s, "b").R, Colour(s, "b").G, Colour(s, "b").B));
      s.Run("tnColorObjects", "Option=ByArea2", "b");
      // ByArea2 with b alone is expected to give grey (127,127,127).
      Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), Colour(s, "b").ToArgb());
      s.Run("tnColorObjects", "Option=AllByOne", "a b");
      Assert.Equal(Colour(s, "a"), Colour(s, "b"));
      // Without an option, a and b must still end with an object colour.
      s.Run("tnColorObjects", "a b");
      Assert.NotEqual(Color.Empty, Colour(s, "a"));
    }

    static bool[] Selected(Scenario s, params string[] names) => names.Select(n => s[n].IsSelected).ToArray();

    [Fact]
    public void SelMeshNoUVSelectsOnlyMeshesWithoutTextureCoordinates()
    {
      // SelAll selects both meshes, and the command must leave only the mesh without UVs selected.
      var s = new Scenario().Add("plain", Quad(0, 0, 1, 1)).Add("uv", Quad(0, 0, 1, 1, uv: true)).Run("SelAll", "tnSelMeshNoUV");
      Assert.Equal(new[] { true, false }, Selected(s, "plain", "uv"));
    }

    [Fact]
    public void SelMeshByFaceCountSelectsAtOrBelowTheCountAndDefaultsTo100()
    {
      // Grids of 1, 2 and 3 give face counts 1, 4 and 9. A limit of 4 includes 4, so it selects 1
      // and 4.
      var s = new Scenario().Add("1", Grid(1)).Add("4", Grid(2)).Add("9", Grid(3)).Run("SelAll", "tnSelMeshByFaceCount", "4");
      Assert.Equal(new[] { true, true, false }, Selected(s, "1", "4", "9"));
      // No SelAll precedes this Run, yet all three end up selected. The command picks from every
      // mesh, and an empty answer uses 100.
      Assert.Equal(new[] { true, true, true }, Selected(s.Run("tnSelMeshByFaceCount", ""), "1", "4", "9"));
    }

    [Fact]
    public void SelMeshByAreaSelectsAtOrBelowTheArea()
    {
      var s = new Scenario().Add("1", Quad(0, 0, 1, 1)).Add("100", Quad(0, 0, 10, 10)).Add("400", Quad(0, 0, 20, 20));
      // Areas 1, 100 and 400 against a limit of 100, which counts as at or below.
      Assert.Equal(new[] { true, true, false }, Selected(s.Run("tnSelMeshByArea", "100"), "1", "100", "400"));
    }

    [Fact]
    public void SelBrepByAreaSelectsSingleFacesStrictlyBelowTheArea()
    {
      var s = new Scenario().Add("50", Rectangle(5, 10)).Add("150", Rectangle(15, 10)).Add("box", Scenario.Box);
      // The 50 rectangle passes and the 150 one does not. The box is not selected even though each
      // face has area 1, because it has six faces.
      Assert.Equal(new[] { true, false, false }, Selected(s.Run("tnSelBrepByArea", "100"), "50", "150", "box"));
    }

    [Fact]
    public void SelBrepByEdgeCountPassesOverMultiFaceBreps()
    {
      var triangle = Brep.CreateTrimmedPlane(Plane.WorldXY, new Curve[] {
        new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 0, 0)), new LineCurve(new Point3d(4, 0, 0), new Point3d(0, 4, 0)),
        new LineCurve(new Point3d(0, 4, 0), new Point3d(0, 0, 0)) });
      var s = new Scenario().Add("box", Scenario.Box).Add("square", Rectangle(2, 2)).Add("triangle", triangle);
      // A limit of 4 edges selects the square but not the 3-edge triangle. The six-face box must
      // be passed over without a Failure message.
      s.Run("SelAll", "tnSelBrepByEdgeCount", "4");
      Assert.DoesNotContain("Failure", s.Output);
      Assert.Equal(new[] { true, false }, Selected(s, "square", "triangle"));
    }
  }
}
