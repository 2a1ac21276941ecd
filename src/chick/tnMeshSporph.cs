/*
 * Transfers points, curves and meshes from a base mesh onto a target mesh, adding the results as
 * new objects and leaving the inputs in place. For each input point the closest point on the base
 * mesh is found as a MeshPoint, and that same MeshPoint is evaluated on the target mesh. The
 * correspondence therefore rests on the MeshPoint's face index and barycentric values applying to
 * both meshes. The output sits on the target at the same signed height along the target normal as
 * the input had along the base normal. Curves are sampled into polylines and meshes are moved
 * vertex by vertex, all through PointSporphData.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace chick
{
  public class tnMeshSporph : Command
  {
    public tnMeshSporph()
    {
      Instance = this;
    }

    public static tnMeshSporph Instance { get; private set; }

    public override string EnglishName => "tnMeshSporph";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef[] objRefs;
      using (GetObject go = new GetObject())
      {
        go.SetCommandPrompt("Select curve(s), point(s) or mesh(s)");
        go.GeometryFilter = ObjectType.Point | ObjectType.Curve | ObjectType.Mesh;
        go.GroupSelect = true;

        if (go.GetMultiple(1, 0) != GetResult.Object)
          return Result.Cancel;

        objRefs = go.Objects();
      }

      Mesh baseMesh;
      using (GetObject go = new GetObject())
      {
        go.SetCommandPrompt("Base mesh");
        go.GeometryFilter = ObjectType.Mesh;
        go.DisablePreSelect();

        if (go.Get() != GetResult.Object)
          return Result.Cancel;
        baseMesh = go.Object(0).Mesh();
      }

      Mesh targetMesh;
      using (GetObject go = new GetObject())
      {
        go.SetCommandPrompt("Target mesh");
        go.GeometryFilter = ObjectType.Mesh;
        go.DisablePreSelect();

        if (go.Get() != GetResult.Object)
          return Result.Cancel;
        targetMesh = go.Object(0).Mesh();
      }

      // Sporph
      double maxDist = double.MaxValue;
      // maxDist sets no distance limit on the closest-point search, so a point far from the base
      // mesh still projects onto it.
      StatusBar.ShowProgressMeter(0, objRefs.Length, "Processing breps...", true, true);
      int count = objRefs.Length;
      for (int i = 0; i < count; i++)
      {
        // The geometry is duplicated, and the switch covers every type the selection filter
        // allows; each result is added as a new object.
        var geometry = objRefs[i].Geometry().Duplicate();
        switch (geometry.ObjectType)
        {
          case ObjectType.Point:
            var pt = ((Point)geometry).Location;
            var surPoint = baseMesh.ClosestMeshPoint(pt, maxDist);
            if (surPoint is not null)
            {
              var RefPt = baseMesh.PointAt(surPoint);
              var RefNorm = baseMesh.NormalAt(surPoint); RefNorm.Unitize();
              // The base-mesh MeshPoint is evaluated on the target; no closest-point search is
              // made on the target mesh.
              var targetPt = targetMesh.PointAt(surPoint);
              var targetNorm = targetMesh.NormalAt(surPoint); targetNorm.Unitize();
              doc.Objects.AddPoint(PointSporphData(pt, RefPt, RefNorm, targetPt, targetNorm));
            }
            break;
          case ObjectType.Curve:
            double step = doc.ModelAbsoluteTolerance * 5;
            doc.Objects.AddPolyline(CurveSporph(geometry as Curve, baseMesh, targetMesh, maxDist, step));
            break;
          case ObjectType.Mesh:
            doc.Objects.AddMesh(MeshSporph(geometry as Mesh, baseMesh, targetMesh, maxDist));
            // MeshSporph replaces this meter with its own and hides it, so it is shown again.
            StatusBar.ShowProgressMeter(0, objRefs.Length, "Processing breps...", true, true);
            StatusBar.UpdateProgressMeter(i, true);
            break;
        }

        // Progress repaints only every 100 objects, starting with object 0, and RhinoApp.Wait lets
        // the UI process messages in between.
        if (i % 100 == 0)
        {
          StatusBar.UpdateProgressMeter(i, true);
          RhinoApp.Wait();
        }
      }
      StatusBar.HideProgressMeter();
      doc.Views.Redraw();
      return Result.Success;
    }

    private Point3d PointSporphData(
        Point3d pt,
        Point3d pRef, Vector3d nRef,
        Point3d pTarget, Vector3d nTarget)
    {
      // h is the dot product of the offset with the unit base normal, the signed height above the
      // base; e.g. pt (0,0,5), pRef at the origin and nRef (0,0,1) give h = 5, and with pTarget
      // (10,0,2) and nTarget (1,0,0) the result is (15,0,2).
      var d = pt - pRef;
      double h = Vector3d.Multiply(d, nRef);
      return pTarget + nTarget * h;
    }
    private Mesh MeshSporph(Mesh mesh, Mesh refMesh, Mesh targetMesh, double maxDist)
    {
      int vertCount = mesh.Vertices.Count;
      var verts = mesh.Vertices.ToPoint3dArray();
      var surPoints = new MeshPoint[vertCount];
      var refPts = new Point3d[vertCount];
      var refNorms = new Vector3d[vertCount];
      var targetPts = new Point3d[vertCount];
      var targetNorms = new Vector3d[vertCount];

      StatusBar.ShowProgressMeter(0, vertCount, "Processing breps...", true, true);
      // Closest points are found one vertex at a time, filling arrays indexed like the vertices.
      for (int i = 0; i < vertCount; i++)
      {
        var surPt = refMesh.ClosestMeshPoint(verts[i], maxDist);
        // A vertex with no closest point gets identical reference and target points with equal
        // normals, so h is 0 and the vertex keeps its position.
        if (surPt == null)
        {  // 投影失敗的點：保留原點或置為 NaN（依需要）
          refPts[i] = verts[i];         // ★永遠有東西
          refNorms[i] = Vector3d.ZAxis;       // ★或其它預設
          targetPts[i] = verts[i];
          targetNorms[i] = Vector3d.ZAxis;
          continue;
        }

        refPts[i] = refMesh.PointAt(surPt);
        var rn = refMesh.NormalAt(surPt); rn.Unitize();
        refNorms[i] = rn;

        targetPts[i] = targetMesh.PointAt(surPt);
        var tn = targetMesh.NormalAt(surPt); tn.Unitize();
        targetNorms[i] = tn;

        // 直接在這裡跑進度
        if (i % 100 == 0)
        {
          StatusBar.UpdateProgressMeter(i, true);
          RhinoApp.Wait();
        }
      }
      StatusBar.HideProgressMeter();

      //-------------------------------------------------------
      // 最後一回合才並行計算 newVerts
      //-------------------------------------------------------
      var newVerts = new Point3d[vertCount];
      // Each iteration reads and writes only index i, so this final pass runs in parallel.
      Parallel.For(
          0, vertCount,
          i =>
          {
            newVerts[i] = PointSporphData(
                verts[i],
                refPts[i], refNorms[i],
                targetPts[i], targetNorms[i]);
          });

      //-------------------------------------------------------
      // 重新組 Mesh
      //-------------------------------------------------------
      Mesh result = new Mesh();
      // New vertices keep the original order, so the copied faces keep valid vertex indices.
      result.Vertices.AddVertices(newVerts);
      result.Faces.AddFaces(mesh.Faces);
      if (mesh.TextureCoordinates.Count == mesh.Vertices.Count)
      {
        // new mesh vertext count equal to the original, thus
        // the texture coordinates can be applied to the new mesh
        result.TextureCoordinates.SetTextureCoordinates(mesh.TextureCoordinates.ToArray());
      }
      // Vertex normals are recomputed for the moved positions.
      result.Normals.ComputeNormals();
      result.UnifyNormals();
      result.Compact();
      return result;
    }
    private Polyline CurveSporph(Curve curve, Mesh refMesh, Mesh targetMesh, double maxDist, double step)
    {
      var nurbsCurve = curve.ToNurbsCurve();
      double curveLength = nurbsCurve.GetLength();
      // ptCount is the number of segments, at least 2; e.g. length 1 with step 0.05 gives 20
      // segments, and DivideByCount with true returns 21 parameters for an open curve, ends
      // included.
      int ptCount = Math.Max(2, (int)(curveLength / step));
      var paramValues = nurbsCurve.DivideByCount(ptCount, true);
      var pts = paramValues.Select(p => nurbsCurve.PointAt(p)).ToArray();

      var morphPts = new List<Point3d>();
      for (int i = 0; i < pts.Length; i++)
      {
        var surPt = refMesh.ClosestMeshPoint(pts[i], maxDist);
        if (surPt is null)
        {
          // Samples with no closest point keep their original position.
          morphPts.Add(pts[i]);
          continue;
        }

        var refPt = refMesh.PointAt(surPt);
        var refNorm = refMesh.NormalAt(surPt); refNorm.Unitize();
        var targetPt = targetMesh.PointAt(surPt);
        var targetNorm = targetMesh.NormalAt(surPt); targetNorm.Unitize();

        morphPts.Add(PointSporphData(pts[i], refPt, refNorm, targetPt, targetNorm));
      }
      // For a closed curve the division does not repeat the start, so the first morphed point is
      // appended to close the polyline.
      if (curve.IsClosed)
        morphPts.Add(morphPts[0]);

      return new Polyline(morphPts);
    }
  }
}
