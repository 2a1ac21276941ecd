// Stand-in for Rhino: the document's object table.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
  public class ObjectTable
  {
    readonly RhinoDoc doc;
    readonly List<RhinoObject> objects = new List<RhinoObject>();

    internal ObjectTable(RhinoDoc doc) => this.doc = doc;

    internal IEnumerable<RhinoObject> All => objects;

    /// <summary>Adds an object read from the file, keeping its id.</summary>
    internal void Load(GeometryBase geometry, ObjectAttributes attributes) =>
      objects.Add(new RhinoObject(attributes.ObjectId, geometry, attributes));

    /// <summary>An object by its name or id; a grip as name:index (its owner's grips are turned on).</summary>
    internal RhinoObject FindByNameOrId(string token)
    {
      int colon = token.LastIndexOf(':');
      if (colon > 0 && int.TryParse(token.Substring(colon + 1), out int index))
      {
        var owner = FindByNameOrId(token.Substring(0, colon));
        if (owner == null) return null;
        if (!owner.GripsOn) owner.GripsOn = true;
        var grips = owner.GetGrips();
        return index >= 0 && index < grips.Length ? grips[index] : null;
      }
      return Guid.TryParse(token, out var id) ? FindId(id) : objects.FirstOrDefault(o => o.Committed.Name == token);
    }

    public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) =>
      objects.Where(settings.Matches).ToList();

    /// <summary>There are no lights in this host, and grips are never counted as selected.</summary>
    public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
      objects.Where(o => o.IsSelected).ToList();

    public RhinoObject FindId(Guid id) => objects.FirstOrDefault(o => o.Id == id);

    public RhinoObject[] FindByLayer(Layer layer) => objects.Where(o => o.Committed.LayerIndex == layer.Index).ToArray();

    public bool Hide(RhinoObject obj, bool ignoreLayerMode) => ChangeMode(obj, ObjectMode.Normal, ObjectMode.Hidden);
    public bool Show(RhinoObject obj, bool ignoreLayerMode) => ChangeMode(obj, ObjectMode.Hidden, ObjectMode.Normal);
    public bool Lock(Guid objectId, bool ignoreLayerMode) => ChangeMode(FindId(objectId), ObjectMode.Normal, ObjectMode.Locked);
    public bool Unlock(RhinoObject obj, bool ignoreLayerMode) => ChangeMode(obj, ObjectMode.Locked, ObjectMode.Normal);

    static bool ChangeMode(RhinoObject obj, ObjectMode from, ObjectMode to)
    {
      if (obj == null || obj.Committed.Mode != from) return false;
      obj.Attributes.Mode = to;
      return obj.CommitChanges();
    }

    /// <summary>Adds a copy of the geometry; without attributes it goes on the current layer.</summary>
    public Guid Add(GeometryBase geometry, ObjectAttributes attributes = null)
    {
      if (geometry == null) return Guid.Empty;
      attributes ??= new ObjectAttributes { LayerIndex = doc.Layers.CurrentLayerIndex };
      var obj = new RhinoObject(Guid.NewGuid(), geometry.Duplicate(), attributes);
      objects.Add(obj);
      return obj.Id;
    }

    public Guid AddCurve(Curve curve, ObjectAttributes attributes = null) => Add(curve, attributes);
    public Guid AddMesh(Mesh mesh, ObjectAttributes attributes = null) => Add(mesh, attributes);
    public Guid AddSubD(SubD subD, ObjectAttributes attributes = null) => Add(subD, attributes);
    public Guid AddPoint(Point3d point) => Add(new Point(point));
    public Guid AddPolyline(IEnumerable<Point3d> points) => Add(new PolylineCurve(points));

    public bool Delete(ObjRef objref, bool quiet) => Delete(objref.ObjectId, quiet);
    public bool Delete(RhinoObject obj) => Delete(obj, true, false);
    public bool Delete(RhinoObject obj, bool quiet) => Delete(obj, quiet, false);
    public bool Delete(Guid objectId, bool quiet) => FindId(objectId) is RhinoObject obj && Delete(obj, quiet, false);

    /// <summary>Without ignoreModes, objects that are hidden or locked, or on a hidden or locked layer, are not deleted.</summary>
    public bool Delete(RhinoObject obj, bool quiet, bool ignoreModes) => (ignoreModes || obj.Mode == ObjectMode.Normal) && objects.Remove(obj);

    /// <summary>With deleteOriginal the object keeps its id and takes the moved geometry; else a moved copy is added.</summary>
    public Guid Transform(RhinoObject obj, Transform xform, bool deleteOriginal)
    {
      var geometry = obj.Geometry.Duplicate();
      if (!geometry.Transform(xform)) return Guid.Empty;
      if (!deleteOriginal) return Add(geometry, obj.Committed);
      obj.Geometry = geometry;
      return obj.Id;
    }

    /// <summary>Puts a copy of the geometry in the object's place: same id and attributes.</summary>
    public bool Replace(ObjRef objref, GeometryBase geometry) => Replace(objref.ObjectId, geometry);

    public bool Replace(Guid objectId, GeometryBase geometry)
    {
      var obj = FindId(objectId);
      if (obj == null || geometry == null) return false;
      obj.Geometry = geometry.Duplicate();
      return true;
    }

    public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet)
    {
      var obj = FindId(objectId);
      if (obj == null) return false;
      obj.Attributes = newAttributes;
      return true;
    }

    /// <summary>Selects the objects found among the ids (others, such as Guid.Empty, are passed over); returns how many became selected.</summary>
    public int Select(IEnumerable<Guid> objectIds) => objectIds.Sum(id => FindId(id)?.Select(true) ?? 0);

    public int UnselectAll()
    {
      var selected = objects.Where(o => o.IsSelected).ToList();
      selected.ForEach(o => o.Select(false));
      return selected.Count;
    }

    /// <summary>Writes the grips' locations into the owner's curve as its control points (a seam grip as both); returns the owner.</summary>
    public RhinoObject GripUpdate(RhinoObject obj, bool deleteOriginal)
    {
      if (obj.Geometry is not Curve curve || !obj.GripsOn) return null;
      var nurbs = curve.ToNurbsCurve();
      var grips = obj.GetGrips();
      int last = nurbs.Points.Count - 1;
      foreach (var grip in grips) nurbs.Points.SetPoint(grip.Index, grip.CurrentLocation, nurbs.Points.GetWeight(grip.Index));
      if (grips.Length == last) nurbs.Points.SetPoint(last, grips[0].CurrentLocation, nurbs.Points.GetWeight(last));
      obj.Geometry = nurbs;
      return obj;
    }
  }
}
