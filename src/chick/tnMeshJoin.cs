/*
 * Joins selected meshes into larger meshes wherever two of them meet along a common edge and the
 * faces on either side differ in normal direction by less than the Angle option, in degrees. Each
 * selected mesh is duplicated, and its edges are keyed by their quantized endpoints in one shared
 * map. Keys hit by exactly two edges are tested by angle and recorded as mesh-index pairs. A
 * union-find with one lock per element merges those pairs into groups. Each group of two or more
 * is appended into a copy of its lowest-indexed mesh, which replaces that object while the group's
 * other objects are deleted.
 */
#region Usings

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

#endregion Usings

namespace chick
{
  public class tnMeshJoin : Command
  {
    public tnMeshJoin()
    {
      Instance = this;
    }

    public static tnMeshJoin Instance { get; private set; }

    public override string EnglishName => "tnMeshJoin";
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      double tol = doc.ModelAbsoluteTolerance;
      // Default threshold in degrees; the Angle option can override it, and its value is read back
      // only after selection ends.
      double maxAngle = 10.0;
      ObjRef[] objRefs;
      using (GetObject go = new GetObject())
      {
        go.SetCommandPrompt("Select meshes to join");
        go.GeometryFilter = ObjectType.Mesh;
        var angleOption = new OptionDouble(maxAngle, 0, 360);
        _ = go.AddOptionDouble("Angle", ref angleOption);

        bool wasPreSelected = false;
        GetResult res;
        while (true)
        {
          // Choosing an option or arriving with a preselection both switch the getter to keep what
          // is already selected and loop for another pick, so the user can change Angle or add
          // meshes without losing earlier picks.
          res = go.GetMultiple(1, 0);
          if (res == GetResult.Option)
          {
            go.EnablePreSelect(false, true);
            go.AlreadySelectedObjectSelect = true;
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;
            go.EnableUnselectObjectsOnExit(false);
            continue;
          }

          if (res != GetResult.Object)
            return Result.Cancel;

          if (go.ObjectsWerePreselected)
          {
            wasPreSelected = true;
            go.EnablePreSelect(false, true);
            go.AlreadySelectedObjectSelect = true;
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;
            go.EnableUnselectObjectsOnExit(false);
            continue;
          }
          break;
        }

        if (wasPreSelected)
        {
          for (int i = 0; i < go.ObjectCount; i++)
          {
            var obj = go.Object(i).Object();
            obj?.Select(false);
          }
          doc.Views.Redraw();
        }

        objRefs = go.Objects();
        maxAngle = angleOption.CurrentValue;
      }

      var objs = objRefs
          .Select(item => item.Object())
          .ToArray();
      if (objs.Length == 0)
        return Result.Cancel;

      // duplicate + compute normals (parallel)
      Mesh[] meshes = new Mesh[objs.Length];
      RhinoObject[] meshObjMap = new RhinoObject[objs.Length];  // record object referenced index

      // Each task writes only its own slot i, and a slot stays null when the duplicate is not a
      // Mesh; every later stage skips null slots. Face normals are computed here because
      // ComputeEdgeNormalAngle reads FaceNormals.
      Parallel.For(0, objs.Length, i =>
      {
        if (objs[i].Geometry.Duplicate() is (Mesh m))
        {
          m.FaceNormals.ComputeFaceNormals();
          m.Compact();
          meshes[i] = m;
          meshObjMap[i] = objs[i];
        }
      });

      // build edge → face map (parallel)
      ConcurrentDictionary<EdgeKey, ConcurrentBag<EdgeRef>> edgeMap = new();

      Parallel.For(0, meshes.Length, i =>
      {
        var mesh = meshes[i];
        if (mesh is null)
          return;
        var te = mesh.TopologyEdges;

        var tv = mesh.TopologyVertices;

        for (int ei = 0; ei < te.Count; ei++)
        {
          // 直接得到端點（不再用 Faces[f] 推算）
          var pair = te.GetTopologyVertices(ei);
          if (pair.I < 0 || pair.J < 0)
            continue;          // 防呆：理論上不會發生

          // 拿世界座標與 Quantize
          Point3f a = tv[pair.I];
          Point3f b = tv[pair.J];
          // EdgeKey snaps both endpoints to a grid with cell size tol and orders them, so the same
          // edge found in two meshes, in either direction, yields one key; with tol 0.01 an x of
          // 1.004 becomes 100, as does 0.998.
          var ekey = new EdgeKey(a, b, tol);
          var eref = new EdgeRef(i, ei);

          var bag = edgeMap.GetOrAdd(ekey, _ => new ConcurrentBag<EdgeRef>());
          bag.Add(eref);
        }
      });

      // detect pairs (two faces) & compute angle (parallel)
      var joinPairs = new ConcurrentBag<(int, int)>();

      Parallel.ForEach(edgeMap, kv =>
      {
        var list = kv.Value;
        if (list.Count != 2)
          return;   // 邊界或非流形忽略

        var pair = list.ToArray();
        var er1 = pair[0];
        var er2 = pair[1];

        var a = meshes[er1.MeshIndex];
        var b = meshes[er2.MeshIndex];
        if (a is null || b is null)
          return;

        // A result of -1 (no connected faces) fails the angle >= 0 test; a pair whose two refs
        // come from the same mesh reaches Union, which returns at once for equal roots.
        double angle = ComputeEdgeNormalAngle(a, er1.EdgeIndex, b, er2.EdgeIndex);
        if (angle >= 0.0 && angle < maxAngle)
          joinPairs.Add((er1.MeshIndex, er2.MeshIndex));
      });

      // union-find to cluster meshes (parallel)
      var uf = new ConcurrentUnionFind(meshes.Length);

      Parallel.ForEach(joinPairs, p =>
      {
        uf.Union(p.Item1, p.Item2);
      });

      // Every mesh index lands in exactly one group, so null slots and meshes with no partner form
      // single-member groups that the loop below skips.
      var groups = uf.GetGroups();     // Dictionary<int, List<int>>

      // join each group into one mesh
      int index = 0;
      // The meter is sized by all groups, skipped singletons included, while index counts only the
      // groups actually joined and is the total reported at the end.
      StatusBar.ShowProgressMeter(0, groups.Count, "Processing meshes...", true, true);
      foreach (var group in groups.Values)
      {
        if (group.Count < 2)
          continue;

        // clone first mesh
        var joined = meshes[group[0]].DuplicateMesh();
        for (int i = 1; i < group.Count; i++)
        {
          joined.Append(meshes[group[i]]);
        }
        joined.Compact();

        // update the document object
        doc.Objects.Replace(meshObjMap[group[0]].Id, joined);

        // delete other meshes
        for (int i = 1; i < group.Count; i++)
          doc.Objects.Delete(meshObjMap[group[i]]);

        StatusBar.UpdateProgressMeter(index, true);
        // RhinoApp.Wait lets Rhino process pending UI messages so the meter repaints between
        // groups.
        RhinoApp.Wait();
        index++;
      }

      StatusBar.HideProgressMeter();
      doc.Views.Redraw();
      RhinoApp.WriteLine($"Joined {index} mesh groups.");
      return Result.Success;
    }

    // function: acute angle between two adjecent faces
    private double ComputeEdgeNormalAngle(Mesh meshA, int edgeIndexA, Mesh meshB, int edgeIndexB)
    {
      // Averages the normals of every face touching the edge on each side, then returns the angle
      // between the two averages in degrees, from 0 to 180; e.g. averages (0,0,1) and
      // (0,0.707,0.707) give 45, which fails the default 10.
      MeshTopologyEdgeList teA = meshA.TopologyEdges;
      int[] facesA = teA.GetConnectedFaces(edgeIndexA);
      if (facesA is null || facesA.Length == 0)
        return -1.0;

      // average face normals of meshA
      Vector3d normalA = Vector3d.Zero;
      foreach (int fi in facesA) normalA += meshA.FaceNormals[fi];
      normalA.Unitize();

      MeshTopologyEdgeList teB = meshB.TopologyEdges;
      int[] facesB = teB.GetConnectedFaces(edgeIndexB);
      if (facesB is null || facesB.Length == 0)
        return -1.0;

      // average face normals of meshB
      Vector3d normalB = Vector3d.Zero;
      foreach (int fi in facesB) normalB += meshB.FaceNormals[fi];
      normalB.Unitize();

      // criteria: angle
      return RhinoMath.ToDegrees(Vector3d.VectorAngle(normalA, normalB));
    }

    /* 
     * structures for edge map
     */
    private struct QPoint
    {
      /// <summary>
      /// Each axis is the world coordinate divided by tol and rounded, so equal QPoints mean the
      /// same grid cell.
      /// </summary>
      public readonly long X;
      public readonly long Y;
      public readonly long Z;

      public QPoint(Point3d p, double tol)
      {
        X = (long)Math.Round(p.X / tol);
        Y = (long)Math.Round(p.Y / tol);
        Z = (long)Math.Round(p.Z / tol);
      }
    }
    private struct EdgeKey : IEquatable<EdgeKey>
    {
      public QPoint A;
      public QPoint B;

      public EdgeKey(Point3d p0, Point3d p1, double tol)
      {
        QPoint a = new(p0, tol);
        QPoint b = new(p1, tol);
        // Storing the lexicographically smaller point in A makes the key independent of edge
        // direction: endpoints (5,0,0) and (3,9,9) are stored as A=(3,9,9), B=(5,0,0) in either
        // order.
        if (Compare(a, b) <= 0) { A = a; B = b; }
        else { A = b; B = a; }
      }

      // 自訂字典序比較
      private static int Compare(QPoint a, QPoint b)
      {
        if (a.X != b.X) return a.X.CompareTo(b.X);
        if (a.Y != b.Y) return a.Y.CompareTo(b.Y);
        return a.Z.CompareTo(b.Z);
      }

      /// <summary>
      /// The ConcurrentDictionary compares keys through IEquatable&lt;EdgeKey&gt;; this must agree
      /// with GetHashCode, which hashes the same six values.
      /// </summary>
      public bool Equals(EdgeKey other) =>
        A.X == other.A.X && A.Y == other.A.Y && A.Z == other.A.Z &&
        B.X == other.B.X && B.Y == other.B.Y && B.Z == other.B.Z;

      public override int GetHashCode()
      {
        unchecked
        {
          // The usual 17/31 combining; unchecked lets the multiplications wrap instead of
          // throwing.
          int h = 17;
          h = h * 31 + A.X.GetHashCode();
          h = h * 31 + A.Y.GetHashCode();
          h = h * 31 + A.Z.GetHashCode();
          h = h * 31 + B.X.GetHashCode();
          h = h * 31 + B.Y.GetHashCode();
          h = h * 31 + B.Z.GetHashCode();
          return h;
        }
      }
    }
    private struct EdgeRef
    {
      public int MeshIndex;   // index in meshes[]
      public int EdgeIndex;   // graph-edge index inside that mesh

      public EdgeRef(int m, int e) { MeshIndex = m; EdgeIndex = e; }
    }

    /**
      structures for Union-Find */
    private class ConcurrentUnionFind
    {
      /// <summary>
      /// parent[i] == i marks a root, rank bounds tree height for union by rank, and locks holds
      /// one monitor per element.
      /// </summary>
      private readonly int[] parent;
      private readonly int[] rank;
      private readonly object[] locks;

      public ConcurrentUnionFind(int size)
      {
        parent = new int[size];
        rank = new int[size];
        locks = new object[size];
        for (int i = 0; i < size; i++)
        {
          parent[i] = i;
          rank[i] = 0;
          locks[i] = new object();
        }
      }

      // ⚠️ Find 只能讀取，不需要加鎖（最終穩定）
      private int Find(int x)
      {
        // Walks parent links up to the root without path compression and without locking.
        while (parent[x] != x)
          x = parent[x];
        return x;
      }

      // 🧑‍🤝‍🧑 Union：工人搶積木的關鍵段，需要加鎖
      public void Union(int a, int b)
      {
        while (true)
        {
          int rootA = Find(a);
          int rootB = Find(b);
          if (rootA == rootB)
            return;

          int first = Math.Min(rootA, rootB);
          int second = Math.Max(rootA, rootB);

          // Both root locks are taken in ascending index order, so two threads merging the same
          // roots cannot each hold one lock and wait on the other.
          lock (locks[first])
          {
            lock (locks[second])
            {
              // 確保兩者仍是根節點：另一執行緒已在上鎖前合併其一時，重試
              if (parent[rootA] != rootA || parent[rootB] != rootB)
                continue;

              // The continue above leaves both lock blocks, releasing them, before retrying with
              // fresh roots. The lower-rank root goes under the higher; on a tie rootB goes under
              // rootA and rootA's rank grows, e.g. two rank-0 singletons give a rank-1 root.
              if (rank[rootA] < rank[rootB])
                parent[rootA] = rootB;
              else
              {
                parent[rootB] = rootA;
                if (rank[rootA] == rank[rootB])
                  rank[rootA]++;
              }

              return; // ✅ 成功 union
            }
          }
        }
      }

      public Dictionary<int, List<int>> GetGroups()
      {
        var dict = new Dictionary<int, List<int>>();
        // Groups members by their final root and is meant to run after every Union has finished;
        // indices are added in ascending order.
        for (int i = 0; i < parent.Length; i++)
        {
          int root = Find(i);
          if (!dict.TryGetValue(root, out var list))
          {
            list = new List<int>();
            dict[root] = list;
          }
          list.Add(i);
        }

        return dict;
      }
    }
  }
}
