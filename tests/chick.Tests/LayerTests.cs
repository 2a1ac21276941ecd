/*
 * Tests for the layer-purge and material-naming commands. Each test builds a model in a Scenario,
 * runs typed command lines against it, and checks the returned document and printed text. Each Run
 * reopens the model as built so far, so one Run's edits never carry into the next.
 */
using System.Drawing;
using Rhino.DocObjects;
using Xunit;
using static chick.Tests.Scenario;

namespace chick.Tests
{
  public class LayerTests
  {
    [Fact]
    public void PurgeLayersDeletesTheUncheckedLayersAndTheirObjects()
    {
      var s = new Scenario();
      s.Model.AllLayers.Add(new Layer { Name = "A" });
      // Index 1 is layer A, so B is created as the child A::B and locked. Layers end up as 0
      // Default, 1 A, 2 A::B, 3 C.
      s.Model.AllLayers.Add(new Layer { Name = "B", ParentLayerId = s.Model.AllLayers.FindIndex(1).Id, IsLocked = true });
      s.Model.AllLayers.Add(new Layer { Name = "C" });
      // Object oi goes on layer i, so o2 sits on the locked child B and o3 on C.
      for (int i = 0; i < 4; i++) s.Add("o" + i, Quad(i, 0, i + 1, 1), i);
      s.Model.Objects.Add(Quad(0, 0, 1, 1), new ObjectAttributes { Name = "locked", LayerIndex = 3, Mode = ObjectMode.Locked });
      s.Run("tnPurgeLayers", "Cancel");
      Assert.Equal(4, s.Doc.Layers.Count());
      // The listing leaves Default out and starts every layer unchecked. Answering 1 checks A, so
      // B and C are purged with o2, o3 and the locked object, even though B and that object are
      // locked.
      s.Run("tnPurgeLayers", "1");
      Assert.Contains("1. [ ] A\n  2. [ ] A::B\n  3. [ ] C\n", s.Output);
      Assert.Contains("Cleanup complete.", s.Output);
      Assert.Equal(new[] { "Default", "A" }, s.Doc.Layers.Select(l => l.FullPath));
      Assert.Equal(new[] { "o0", "o1" }, s.Doc.Objects.All.Select(o => o.Attributes.Name));
    }

    [Fact]
    public void SetMaterialNameAsksForAPartLayerThenNamesTheMeshAndGivesItANewMaterial()
    {
      var s = new Scenario();
      s.Model.AllLayers.AddLayer("Upper", Color.Red);
      s.Add("m", Quad(0, 0, 1, 1));
      var unnamed = s.Model.Objects.Add(Quad(0, 0, 1, 1), new ObjectAttributes { LayerIndex = 1 });
      s.Run("tnSetMaterialName", "m", "Tooling", "upper__toe");
      var a = s["upper__toe"].Attributes;
      var material = s.Doc.Materials.FindIndex(a.MaterialIndex);
      // The renamed mesh is expected on layer Tooling, with its own white material and a teal
      // object colour.
      Assert.Equal(("Tooling", ObjectMaterialSource.MaterialFromObject, Color.White.ToArgb(), Color.Teal.ToArgb()),
        (s.Doc.Layers[a.LayerIndex].Name, a.MaterialSource, material.DiffuseColor.ToArgb(), a.ObjectColor.ToArgb()));
      Assert.Contains("upper__toe_m", s.Output);
      // The unnamed mesh is picked by its id, and an empty name is given. It is the only mesh to
      // get a material in that fresh run, so the material is at index 0.
      Assert.Equal("upper___m", s.Run("tnSetMaterialName", unnamed.ToString(), "").Doc.Materials.FindIndex(0).Name);
      // Cancel at the first prompt, or after answering 2, must leave m on layer 0 with no material
      // (-1).
      foreach (var cancel in new[] { new[] { "m", "Cancel" }, new[] { "m", "2", "Cancel" } })
      {
        s.Run(new[] { "tnSetMaterialName" }.Concat(cancel).ToArray());
        Assert.Equal((0, -1), (s["m"].Attributes.LayerIndex, s["m"].Attributes.MaterialIndex));
      }
    }
  }
}
