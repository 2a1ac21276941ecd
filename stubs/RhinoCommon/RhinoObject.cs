// Stand-in for Rhino: document objects, grips, object references and the enumerator settings.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  /// <summary>An object of the document: its geometry and its own attributes; selection is runtime state only.</summary>
  public class RhinoObject
  {
    ObjectAttributes attributes, edited;
    GripObject[] grips;

    internal RhinoObject(Guid id, GeometryBase geometry, ObjectAttributes attributes)
    {
      Id = id;
      Geometry = geometry;
      this.attributes = attributes.Duplicate();
      this.attributes.ObjectId = id;
    }

    internal bool IsSelected { get; set; }
    internal virtual ObjectType ObjectType => Geometry.ObjectType;

    /// <summary>Whether a type filter takes the object; None takes every object.</summary>
    internal bool IsOfType(ObjectType filter) => filter == ObjectType.None || (filter & ObjectType) != 0;

    /// <summary>The attributes as the document holds them: the last ones committed.</summary>
    internal ObjectAttributes Committed => attributes;

    /// <summary>The mode that counts: the object's own, or hidden on a hidden layer and locked on a locked one.</summary>
    internal ObjectMode Mode
    {
      get
      {
        var layer = RhinoDoc.ActiveDoc?.Layers[attributes.LayerIndex];
        return attributes.Mode == ObjectMode.Hidden || layer?.IsVisible == false ? ObjectMode.Hidden
          : layer?.IsLocked == true ? ObjectMode.Locked : attributes.Mode;
      }
    }

    public Guid Id { get; }
    public GeometryBase Geometry { get; internal set; }

    /// <summary>
    /// Get gives the object's own attributes to edit: edits take effect at CommitChanges(), and those not committed
    /// are dropped when the command ends. Set replaces them at once (the object keeps its id).
    /// </summary>
    public ObjectAttributes Attributes
    {
      get => edited ??= attributes.Duplicate();
      set
      {
        edited = value.Duplicate();
        CommitChanges();
      }
    }

    internal void DiscardChanges() => edited = null;

    /// <summary>
    /// Turning grips on makes one grip for each NURBS control point of a curve; where a closed curve's first and
    /// last points are one (its seam), they are one grip, the first.
    /// </summary>
    public bool GripsOn
    {
      get => grips != null;
      set
      {
        grips = null;
        if (!value) return;
        var curve = Geometry as Curve;
        var points = curve?.ToNurbsCurve().Points.Select(p => p.Location).ToList() ?? new List<Point3d>();
        if (curve?.IsClosed == true && points[0].DistanceTo(points[^1]) < RhinoMath.ZeroTolerance) points.RemoveAt(points.Count - 1);
        grips = points.Select((p, i) => new GripObject(this, i, p)).ToArray();
      }
    }

    public GripObject[] GetGrips() => grips;

    /// <summary>Hidden and locked objects, and those on hidden or locked layers, cannot be selected. Returns 1 when the object ends selected, else 0.</summary>
    public int Select(bool on)
    {
      IsSelected = on && Mode == ObjectMode.Normal;
      return IsSelected ? 1 : 0;
    }

    /// <summary>Makes the edited attributes the object's; false when the object is not in the active document.</summary>
    public bool CommitChanges()
    {
      if (edited != null)
      {
        edited.ObjectId = Id;
        attributes = edited.Duplicate();
      }
      if (Mode != ObjectMode.Normal) IsSelected = false;
      return RhinoDoc.ActiveDoc?.Objects.FindId(Id) == this;
    }
  }

  /// <summary>A grip of a curve object: one of its control points.</summary>
  public class GripObject : RhinoObject
  {
    internal GripObject(RhinoObject owner, int index, Point3d location)
      : base(Guid.NewGuid(), new Point(location), new ObjectAttributes())
    {
      OwnerId = owner.Id;
      Index = index;
    }

    internal override ObjectType ObjectType => ObjectType.Grip;

    public Guid OwnerId { get; }
    public int Index { get; }

    public Point3d CurrentLocation
    {
      get => ((Point)Geometry).Location;
      set => ((Point)Geometry).Location = value;
    }
  }

  /// <summary>A reference to a picked object; it follows the object in the document and yields null once it is deleted.</summary>
  public class ObjRef
  {
    readonly RhinoObject obj;

    internal ObjRef(RhinoObject obj) => this.obj = obj;

    public Guid ObjectId => obj.Id;
    public RhinoObject Object() => obj is GripObject ? obj : RhinoDoc.ActiveDoc.Objects.FindId(obj.Id);
    public GeometryBase Geometry() => Object()?.Geometry;
    public Rhino.Geometry.Mesh Mesh() => Geometry() as Rhino.Geometry.Mesh;
    public Rhino.Geometry.Curve Curve() => Geometry() as Rhino.Geometry.Curve;
    public Rhino.Geometry.SubD SubD() => Geometry() as Rhino.Geometry.SubD;
  }

  /// <summary>Which objects an enumeration lists, by object (or layer) mode and geometry type; Rhino's defaults.</summary>
  public class ObjectEnumeratorSettings
  {
    public bool NormalObjects { get; set; } = true;
    public bool LockedObjects { get; set; } = true;
    public bool HiddenObjects { get; set; }
    public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;

    internal bool Matches(RhinoObject obj)
    {
      var mode = obj.Mode;
      bool byMode = mode == ObjectMode.Hidden ? HiddenObjects : mode == ObjectMode.Locked ? LockedObjects : NormalObjects;
      return byMode && obj.IsOfType(ObjectTypeFilter);
    }
  }
}
