// Stand-in for Rhino: the geometry members that the plug-in calls and Rhino3dm lacks, each computed here
// (C# 14 extension members on Rhino3dm's own types).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.Runtime.InteropWrappers;

namespace Rhino.Geometry
{
  public class AreaMassProperties
  {
    AreaMassProperties(double area) => Area = area;

    public double Area { get; }

    /// <summary>The area of the mesh's faces, a quad as two triangles.</summary>
    public static AreaMassProperties Compute(Mesh mesh) => new AreaMassProperties(mesh.Faces.Sum(face =>
      GeometryExtensions.Triangles(face).Sum(tri => 0.5 * Vector3d.CrossProduct(
        mesh.Vertices.Point3dAt(tri[1]) - mesh.Vertices.Point3dAt(tri[0]),
        mesh.Vertices.Point3dAt(tri[2]) - mesh.Vertices.Point3dAt(tri[0])).Length)));
  }

  public static class GeometryExtensions
  {
    // Gauss-Legendre nodes and weights on [-1, 1]: five points for lengths, three for areas.
    static readonly double[] X5 = { 0, -0.5384693101056831, 0.5384693101056831, -0.9061798459386640, 0.9061798459386640 };
    static readonly double[] W5 = { 0.5688888888888889, 0.4786286704993665, 0.4786286704993665, 0.2369268850561891, 0.2369268850561891 };
    static readonly double[] X3 = { -0.7745966692414834, 0, 0.7745966692414834 };
    static readonly double[] W3 = { 5 / 9.0, 8 / 9.0, 5 / 9.0 };

    static readonly ConstructorInfo MeshPointConstructor = typeof(MeshPoint).GetConstructor(
      BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Mesh), typeof(MeshPointDataStruct) }, null);

    [DllImport("librhino3dm_native")]
    static extern IntPtr ON_SubD_CreateFromMesh(IntPtr constMesh, IntPtr options);

    /// <summary>A face's vertex indices as triangles; a quad's second triangle is A, C, D (weight slots 0, 2, 3).</summary>
    internal static int[][] Triangles(MeshFace f) =>
      f.IsQuad ? new[] { new[] { f.A, f.B, f.C }, new[] { f.A, f.C, f.D } } : new[] { new[] { f.A, f.B, f.C } };

    /// <summary>The four vertex indices of the point's face (a triangle's D is its C), or null for a face the mesh does not have.</summary>
    static int[] Corners(Mesh mesh, MeshPoint meshPoint)
    {
      if (meshPoint.FaceIndex < 0 || meshPoint.FaceIndex >= mesh.Faces.Count) return null;
      var f = mesh.Faces[meshPoint.FaceIndex];
      return new[] { f.A, f.B, f.C, f.D };
    }

    /// <summary>Parameters that cut each span of the curve into equal pieces, ends included.</summary>
    static double[] Samples(Curve curve, int perSpan)
    {
      var samples = new List<double>();
      for (int s = 0; s < curve.SpanCount; s++)
      {
        var span = curve.SpanDomain(s);
        for (int j = 0; j < perSpan; j++) samples.Add(span.ParameterAt((double)j / perSpan));
      }
      samples.Add(curve.Domain.Max);
      return samples.ToArray();
    }

    static double Speed(Curve curve, double t) => curve.DerivativeAt(t, 1)[1].Length;

    static double ArcLength(Curve curve, double a, double b)
    {
      double half = (b - a) / 2, mid = (a + b) / 2, sum = 0;
      for (int k = 0; k < X5.Length; k++) sum += W5[k] * Speed(curve, mid + half * X5[k]);
      return sum * half;
    }

    /// <summary>The arc length from the start to each parameter of ts.</summary>
    static double[] Lengths(Curve curve, double[] ts)
    {
      var lengths = new double[ts.Length];
      for (int i = 1; i < ts.Length; i++) lengths[i] = lengths[i - 1] + ArcLength(curve, ts[i - 1], ts[i]);
      return lengths;
    }

    /// <summary>The parameter at arc length target from the start, by Newton's method inside the piece that holds it.</summary>
    static double ParameterAtLength(Curve curve, double[] ts, double[] lengths, double target)
    {
      int k = Math.Clamp(Array.BinarySearch(lengths, target) is int i && i >= 0 ? i : ~i - 1, 0, ts.Length - 2);
      double a = ts[k], b = ts[k + 1];
      double t = a + (b - a) * (target - lengths[k]) / Math.Max(lengths[k + 1] - lengths[k], 1e-300);
      for (int n = 0; n < 8; n++)
        t = Math.Clamp(t - (lengths[k] + ArcLength(curve, a, t) - target) / Math.Max(Speed(curve, t), 1e-300), a, b);
      return t;
    }

    static Vector3d VertexNormal(Mesh mesh, int vertex)
    {
      if (mesh.Normals.Count == mesh.Vertices.Count) return new Vector3d(mesh.Normals[vertex]);
      var sum = Vector3d.Zero;
      foreach (var f in mesh.Vertices.GetVertexFaces(vertex).Select(i => mesh.Faces[i]))
      {
        // The cross product of the diagonals (of a triangle: C - A and C - B) is along the face normal.
        var n = Vector3d.CrossProduct(mesh.Vertices.Point3dAt(f.C) - mesh.Vertices.Point3dAt(f.A), mesh.Vertices.Point3dAt(f.D) - mesh.Vertices.Point3dAt(f.B));
        n.Unitize();
        sum += n;
      }
      sum.Unitize();
      return sum;
    }

    static MeshFace Flipped(MeshFace f) => f.IsQuad ? new MeshFace(f.A, f.D, f.C, f.B) : new MeshFace(f.A, f.C, f.B);

    static IEnumerable<(int, int)> DirectedEdges(MeshFace f)
    {
      int[] v = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
      return v.Select((a, i) => (a, v[(i + 1) % v.Length]));
    }

    /// <summary>Faces grouped by the undirected edges (pairs of vertex indices) that they share.</summary>
    static Dictionary<(int, int), List<int>> FacesByEdge(Mesh mesh)
    {
      var map = new Dictionary<(int, int), List<int>>();
      for (int i = 0; i < mesh.Faces.Count; i++)
        foreach (var (a, b) in DirectedEdges(mesh.Faces[i]))
        {
          var key = (Math.Min(a, b), Math.Max(a, b));
          if (!map.TryGetValue(key, out var list)) map[key] = list = new List<int>();
          list.Add(i);
        }
      return map;
    }

    /// <summary>The closest point to p on triangle a, b, c, with its barycentric weights.</summary>
    static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c, out double[] w)
    {
      Vector3d ab = b - a, ac = c - a, ap = p - a;
      double d00 = ab * ab, d01 = ab * ac, d11 = ac * ac, d20 = ap * ab, d21 = ap * ac, den = d00 * d11 - d01 * d01;
      if (den > 1e-300)
      {
        double v = (d11 * d20 - d01 * d21) / den, u = (d00 * d21 - d01 * d20) / den;
        if (v >= 0 && u >= 0 && u + v <= 1)
        {
          w = new[] { 1 - u - v, v, u };
          return a + ab * v + ac * u;
        }
      }
      Point3d[] corners = { a, b, c };
      w = null;
      Point3d best = Point3d.Unset;
      for (int i = 0; i < 3; i++)
      {
        Point3d s = corners[i], e = corners[(i + 1) % 3];
        double len = (e - s) * (e - s), t = len > 0 ? Math.Clamp((p - s) * (e - s) / len, 0, 1) : 0;
        var q = s + (e - s) * t;
        if (w != null && q.DistanceToSquared(p) >= best.DistanceToSquared(p)) continue;
        best = q;
        w = new double[3];
        w[i] = 1 - t;
        w[(i + 1) % 3] = t;
      }
      return best;
    }

    extension(Curve curve)
    {
      /// <summary>The parameter of the closest point: the nearest of 32 samples a span, refined by golden-section search.</summary>
      public bool ClosestPoint(Point3d testPoint, out double t)
      {
        var ts = Samples(curve, 32);
        Func<double, double> distance = s => curve.PointAt(s).DistanceToSquared(testPoint);
        var d2 = ts.Select(distance).ToArray();
        int best = Array.IndexOf(d2, d2.Min());
        double a = ts[Math.Max(0, best - 1)], b = ts[Math.Min(ts.Length - 1, best + 1)], g = (Math.Sqrt(5) - 1) / 2;
        double x1 = b - g * (b - a), x2 = a + g * (b - a), f1 = distance(x1), f2 = distance(x2);
        for (int k = 0; k < 100; k++)
        {
          if (f1 < f2) { b = x2; x2 = x1; f2 = f1; x1 = b - g * (b - a); f1 = distance(x1); }
          else { a = x1; x1 = x2; f1 = f2; x2 = a + g * (b - a); f2 = distance(x2); }
        }
        t = d2[best] <= distance((a + b) / 2) ? ts[best] : (a + b) / 2;
        return RhinoMath.IsValidDouble(t);
      }

      /// <summary>A polycurve's segments, a polyline's line segments, else the pieces between C1 discontinuities.</summary>
      public Curve[] DuplicateSegments()
      {
        if (curve is PolyCurve poly) return poly.Explode();
        if (curve is PolylineCurve pl)
          return Enumerable.Range(0, pl.PointCount - 1).Select(i => (Curve)new LineCurve(pl.Point(i), pl.Point(i + 1))).ToArray();
        var kinks = new List<double>();
        for (double t0 = curve.Domain.Min; curve.GetNextDiscontinuity(Continuity.C1_continuous, t0, curve.Domain.Max, out double t); t0 = t)
          kinks.Add(t);
        return kinks.Count == 0 ? new[] { curve.DuplicateCurve() } : curve.Split(kinks);
      }

      public double GetLength() => Lengths(curve, Samples(curve, 16))[^1];

      /// <summary>Parameters at equal arc length: n + 1 on an open curve, n on a closed one (its end is its start).</summary>
      public double[] DivideByCount(int segmentCount, bool includeEnds)
      {
        if (segmentCount < 1) return null;
        var ts = Samples(curve, 16);
        var lengths = Lengths(curve, ts);
        int last = curve.IsClosed ? segmentCount - 1 : segmentCount;
        return Enumerable.Range(0, last + 1)
          .Where(i => includeEnds || (i != 0 && i != segmentCount))
          .Select(i => i == 0 ? curve.Domain.Min : i == segmentCount ? curve.Domain.Max
            : ParameterAtLength(curve, ts, lengths, lengths[^1] * i / segmentCount))
          .ToArray();
      }
    }

    extension(Mesh mesh)
    {
      /// <summary>The closest point on any face, as face index and barycentric weights; null beyond maxDistance.</summary>
      public MeshPoint ClosestMeshPoint(Point3d testPoint, double maxDistance)
      {
        double bestDistance = double.MaxValue;
        var data = new MeshPointDataStruct { m_edge_index = -1, m_ci_type = (uint)ComponentIndexType.MeshFace };
        for (int fi = 0; fi < mesh.Faces.Count; fi++)
        {
          var tris = Triangles(mesh.Faces[fi]);
          for (int k = 0; k < tris.Length; k++)
          {
            var q = ClosestOnTriangle(testPoint, mesh.Vertices.Point3dAt(tris[k][0]), mesh.Vertices.Point3dAt(tris[k][1]),
              mesh.Vertices.Point3dAt(tris[k][2]), out var w);
            double d = q.DistanceTo(testPoint);
            if (d >= bestDistance) continue;
            bestDistance = d;
            data.m_face_index = data.m_ci_index = fi;
            (data.m_t0, data.m_t1, data.m_t2, data.m_t3) = k == 0 ? (w[0], w[1], w[2], 0.0) : (w[0], 0.0, w[1], w[2]);
            (data.m_Px, data.m_Py, data.m_Pz) = (q.X, q.Y, q.Z);
          }
        }
        return bestDistance <= maxDistance ? (MeshPoint)MeshPointConstructor.Invoke(new object[] { mesh, data }) : null;
      }

      /// <summary>Point3d.Unset for a face index that the mesh does not have.</summary>
      public Point3d PointAt(MeshPoint meshPoint)
      {
        var v = Corners(mesh, meshPoint);
        if (v == null) return Point3d.Unset;
        var p = new Point3d(0, 0, 0);
        for (int k = 0; k < 4; k++) p += mesh.Vertices.Point3dAt(v[k]) * meshPoint.T[k];
        return p;
      }

      /// <summary>
      /// Vertex normals interpolated at the point; where the mesh has none, each is the mean of its faces' normals.
      /// Vector3d.Unset for a face index that the mesh does not have.
      /// </summary>
      public Vector3d NormalAt(MeshPoint meshPoint)
      {
        var v = Corners(mesh, meshPoint);
        if (v == null) return Vector3d.Unset;
        var n = Vector3d.Zero;
        for (int k = 0; k < 4; k++) n += VertexNormal(mesh, v[k]) * meshPoint.T[k];
        return n;
      }

      /// <summary>Turns faces so that faces sharing an edge run it in opposite directions; returns how many turned.</summary>
      public int UnifyNormals()
      {
        var byEdge = FacesByEdge(mesh);
        var visited = new bool[mesh.Faces.Count];
        int turned = 0;
        for (int seed = 0; seed < visited.Length; seed++)
        {
          if (visited[seed]) continue;
          visited[seed] = true;
          var queue = new Queue<int>(new[] { seed });
          while (queue.Count > 0)
          {
            int f = queue.Dequeue();
            foreach (var (a, b) in DirectedEdges(mesh.Faces[f]))
              foreach (int g in byEdge[(Math.Min(a, b), Math.Max(a, b))].Where(g => !visited[g]))
              {
                visited[g] = true;
                queue.Enqueue(g);
                if (!DirectedEdges(mesh.Faces[g]).Contains((a, b))) continue;
                mesh.Faces.SetFace(g, Flipped(mesh.Faces[g]));
                turned++;
              }
          }
        }
        if (turned > 0 && mesh.Normals.Count > 0) mesh.Normals.ComputeNormals();
        return turned;
      }

      /// <summary>One mesh for each set of faces joined through shared edges; each keeps the whole vertex list.</summary>
      public Mesh[] ExplodeAtUnweldedEdges()
      {
        var piece = Enumerable.Range(0, mesh.Faces.Count).ToArray();
        int Root(int i) => piece[i] == i ? i : piece[i] = Root(piece[i]);
        foreach (var faces in FacesByEdge(mesh).Values)
          foreach (int f in faces.Skip(1)) piece[Root(f)] = Root(faces[0]);
        return Enumerable.Range(0, piece.Length).GroupBy(Root).Select(group =>
        {
          var part = new Mesh();
          part.Vertices.AddVertices(mesh.Vertices.ToPoint3fArray());
          part.Faces.AddFaces(group.Select(i => mesh.Faces[i]));
          return part;
        }).ToArray();
      }
    }

    extension(SubD)
    {
      /// <summary>Rhino3dm's native library builds it (ON_SubD_CreateFromMesh, default options).</summary>
      public static SubD CreateFromMesh(Mesh mesh)
      {
        var pointer = ON_SubD_CreateFromMesh(Runtime.Interop.NativeGeometryConstPointer(mesh), IntPtr.Zero);
        return pointer == IntPtr.Zero ? null : Runtime.Interop.CreateFromNativePointer(pointer) as SubD;
      }
    }

    extension(Brep brep)
    {
      /// <summary>The area of the faces inside their trims, by quadrature on a 32 x 32 grid of each face's domain.</summary>
      public double GetArea()
      {
        double area = 0;
        foreach (var face in brep.Faces)
        {
          var loops = face.IsSurface ? null : face.Loops.Select(l => l.To2dCurve()).Select(c => Samples(c, 16).Select(c.PointAt).ToArray()).ToList();
          Interval u = face.Domain(0), v = face.Domain(1);
          const int cells = 32;
          for (int i = 0; i < cells; i++)
            for (int j = 0; j < cells; j++)
              area += CellArea(face, loops, u.ParameterAt((double)i / cells), v.ParameterAt((double)j / cells), u.Length / cells, v.Length / cells, 4);
        }
        return area;
      }
    }

    /// <summary>
    /// Gauss quadrature (3 x 3 points) of the face's area element over one cell of its domain, counting only the
    /// points inside the trim loops; a cell that a trim crosses is split in four, down to depth times.
    /// </summary>
    static double CellArea(BrepFace face, List<Point3d[]> loops, double s0, double t0, double ds, double dt, int depth)
    {
      double sum = 0;
      int inside = 0;
      for (int k = 0; k < 9; k++)
      {
        double s = s0 + ds * (1 + X3[k % 3]) / 2, t = t0 + dt * (1 + X3[k / 3]) / 2;
        if (loops != null && loops.Sum(poly => Crossings(poly, s, t)) % 2 == 0) continue;
        inside++;
        if (face.Evaluate(s, t, 1, out _, out var d))
          sum += Vector3d.CrossProduct(d[0], d[1]).Length * W3[k % 3] * W3[k / 3] * ds * dt / 4;
      }
      if (inside == 0 || inside == 9 || depth == 0) return sum;
      double hs = ds / 2, ht = dt / 2;
      return CellArea(face, loops, s0, t0, hs, ht, depth - 1) + CellArea(face, loops, s0 + hs, t0, hs, ht, depth - 1)
        + CellArea(face, loops, s0, t0 + ht, hs, ht, depth - 1) + CellArea(face, loops, s0 + hs, t0 + ht, hs, ht, depth - 1);
    }

    /// <summary>How many edges of the closed polygon a ray from (s, t) toward +X crosses.</summary>
    static int Crossings(Point3d[] poly, double s, double t) =>
      poly.Zip(poly.Skip(1).Append(poly[0])).Count(e =>
        (e.First.Y > t) != (e.Second.Y > t) &&
        s < e.First.X + (t - e.First.Y) * (e.Second.X - e.First.X) / (e.Second.Y - e.First.Y));
  }
}
