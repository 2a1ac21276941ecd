// Stand-in for Rhino: the document, held as a Rhino3dm File3dm model, and its layer, material and view tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
  public class RhinoDoc
  {
    internal readonly File3dm Model;
    internal string Path;

    public static RhinoDoc ActiveDoc { get; private set; }
    public ObjectTable Objects { get; }
    public LayerTable Layers { get; }
    public MaterialTable Materials { get; }
    public ViewTable Views { get; }
    public double ModelAbsoluteTolerance => Model.Settings.ModelAbsoluteTolerance;
    public UnitSystem ModelUnitSystem => Model.Settings.ModelUnitSystem;

    RhinoDoc(File3dm model, string path)
    {
      Model = model;
      Path = path;
      if (model.AllLayers.Count == 0) model.AllLayers.AddLayer("Default", System.Drawing.Color.Black);
      if (model.AllViews.Count == 0) model.AllViews.Add(DefaultPerspective());
      Layers = new LayerTable(this);
      Materials = new MaterialTable(this);
      Views = new ViewTable(new RhinoViewport(model.AllViews[0].Viewport));
      Objects = new ObjectTable(this);
      foreach (var o in model.Objects) Objects.Load(o.Geometry.Duplicate(), o.Attributes);
    }

    /// <summary>Opens the model at path, or a new empty one when path is null or names no file yet; it becomes the active document.</summary>
    internal static RhinoDoc Open(string path)
    {
      var model = path != null && System.IO.File.Exists(path) ? File3dm.Read(path) : new File3dm();
      if (model == null) throw new System.IO.IOException("Cannot read " + path);
      return ActiveDoc = new RhinoDoc(model, path);
    }

    /// <summary>Writes the model as a version 8 .3dm file: deleted layers are left out and layer indices close up.</summary>
    internal bool Save(string path)
    {
      var file = new File3dm();
      file.Settings.ModelAbsoluteTolerance = ModelAbsoluteTolerance;
      file.Settings.ModelUnitSystem = ModelUnitSystem;
      var newIndex = new Dictionary<int, int>();
      foreach (var layer in Layers)
      {
        newIndex[layer.Index] = file.AllLayers.Count;
        file.AllLayers.Add(layer);
      }
      foreach (var material in Model.AllMaterials) file.AllMaterials.Add(material);
      file.AllViews.Add(Model.AllViews[0]);
      foreach (var obj in Objects.All)
      {
        var attributes = obj.Committed.Duplicate();
        attributes.LayerIndex = newIndex.TryGetValue(attributes.LayerIndex, out int i) ? i : newIndex[Layers.CurrentLayerIndex];
        file.Objects.Add(obj.Geometry, attributes);
      }
      if (!file.Write(path, 8)) return false;
      Path = path;
      return true;
    }

    static ViewInfo DefaultPerspective()
    {
      var view = new ViewInfo { Name = "Perspective" };
      var vp = view.Viewport;
      vp.ChangeToPerspectiveProjection(100, true, 50);
      vp.SetCameraLocation(new Point3d(60, -80, 60));
      vp.SetCameraDirection(Point3d.Origin - vp.CameraLocation);
      vp.SetCameraUp(Vector3d.ZAxis);
      vp.TargetPoint = Point3d.Origin;
      return view;
    }
  }
}

namespace Rhino.DocObjects.Tables
{
  /// <summary>The model's layers; a deleted layer keeps its index until the model is saved, but is no longer listed and its name is free.</summary>
  public class LayerTable : IEnumerable<Layer>
  {
    readonly RhinoDoc doc;

    internal LayerTable(RhinoDoc doc) => this.doc = doc;

    public int CurrentLayerIndex { get; internal set; }
    public Layer CurrentLayer => this[CurrentLayerIndex];
    public Layer this[int index] => doc.Model.AllLayers.FindIndex(index);

    public int Find(string layerName, bool ignoreDeletedLayers) =>
      this.FirstOrDefault(l => string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase))?.Index ?? -1;

    /// <summary>Returns the new layer's index: the highest, as deleted layers keep theirs.</summary>
    public int Add(Layer layer)
    {
      doc.Model.AllLayers.Add(layer);
      return this.Max(l => l.Index);
    }

    /// <summary>Refuses the current layer, a layer already deleted and a layer that holds objects.</summary>
    public bool Delete(int layerIndex, bool quiet)
    {
      if (layerIndex == CurrentLayerIndex || this[layerIndex] == null || doc.Objects.FindByLayer(this[layerIndex]).Length > 0) return false;
      doc.Model.AllLayers.Delete(layerIndex);
      return true;
    }

    /// <summary>
    /// The layers listed when it starts, so that deleting one inside the loop skips none. They are taken by
    /// Rhino3dm's own enumerator: ToList goes by the table's Count and positions, which a deleted layer upsets.
    /// </summary>
    public IEnumerator<Layer> GetEnumerator()
    {
      var layers = new List<Layer>();
      foreach (var layer in doc.Model.AllLayers) layers.Add(layer);
      return layers.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class MaterialTable
  {
    readonly RhinoDoc doc;

    internal MaterialTable(RhinoDoc doc) => this.doc = doc;

    /// <summary>Null for an index that names no material, such as -1 (the default material).</summary>
    public Material FindIndex(int index) =>
      index >= 0 && index < doc.Model.AllMaterials.Count ? doc.Model.AllMaterials.FindIndex(index) : null;

    public int Add(Material material) => doc.Model.AllMaterials.AddMaterial(material);
  }

  public class ViewTable
  {
    internal ViewTable(RhinoViewport viewport) => ActiveView = new RhinoView(viewport);

    public RhinoView ActiveView { get; }

    /// <summary>There is no screen to redraw.</summary>
    public void Redraw() { }
  }
}
