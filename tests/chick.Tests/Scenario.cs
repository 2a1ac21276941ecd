/*
 * Builds a model in memory and, on each Run, writes it to a temporary file. Host.Run opens that
 * file with the typed lines as input and the Run keeps the returned document and printed text.
 * Model is only added to and never refreshed from Doc, so every Run starts from the same model,
 * and only the lines within one Run share a session. The assembly attribute runs all tests one at
 * a time. Static helpers build mesh and brep fixtures, and View adds a camera to the model.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace chick.Tests
{
  /// <summary>A model written to a .3dm file, opened by the host, and command lines typed into it.</summary>
  public class Scenario
  {
    /// <summary>
    /// Layer 0 is Default, added by the constructor, so Add's default layer index refers to it.
    /// </summary>
    public readonly File3dm Model = new File3dm();
    public RhinoDoc Doc;
    public string Output;

    public Scenario() => Model.AllLayers.AddLayer("Default", System.Drawing.Color.Black);

    /// <summary>
    /// Returns itself so Add and Run calls can be chained.
    /// </summary>
    public Scenario Add(string name, GeometryBase geometry, int layer = 0)
    {
      Model.Objects.Add(geometry, new ObjectAttributes { Name = name, LayerIndex = layer });
      return this;
    }

    public Scenario Run(params string[] lines)
    {
      // A fresh GUID name per Run keeps each written model in its own file.
      string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".3dm");
      Model.Write(path, 8);
      var output = new StringWriter();
      // Lines are joined with newlines and given a trailing newline, so the last line is entered
      // too. An empty string answers a prompt with a bare Enter.
      Doc = Host.Run(path, new StringReader(string.Join("\n", lines) + "\n"), output);
      Output = output.ToString();
      // The file is deleted only after Host.Run has returned the document.
      File.Delete(path);
      return this;
    }

    /// <summary>
    /// Takes either a name or an id string, as tests pass unnamed.ToString(). Tests expect null for
    /// an object that no longer exists.
    /// </summary>
    public RhinoObject this[string name] => Doc.Objects.FindByNameOrId(name);
    public GeometryBase Geo(string name) => this[name].Geometry;
    public RhinoObject[] Named(string name) => Doc.Objects.All.Where(o => o.Attributes.Name == name).ToArray();
    /// <summary>
    /// Commands add their results without names, so this is how tests find new objects.
    /// </summary>
    public RhinoObject[] Unnamed => Named("");

    /// <summary>A flat quad mesh with corners (x0,y0,z)…(x1,y1,z), optionally with texture coordinates 0..1.</summary>
    public static Mesh Quad(double x0, double y0, double x1, double y1, double z = 0, bool uv = false)
    {
      var m = new Mesh();
      m.Vertices.Add(x0, y0, z);
      m.Vertices.Add(x1, y0, z);
      m.Vertices.Add(x1, y1, z);
      m.Vertices.Add(x0, y1, z);
      m.Faces.AddFace(0, 1, 2, 3);
      // UVs follow the corner order, so coordinate 2 is (1,1) at corner (x1,y1).
      if (uv) m.TextureCoordinates.AddRange(new[] { new Point2f(0, 0), new Point2f(1, 0), new Point2f(1, 1), new Point2f(0, 1) });
      return m;
    }

    /// <summary>An n x n grid of unit quads at height z.</summary>
    public static Mesh Grid(int n, double z = 0)
    {
      var m = new Mesh();
      // Vertex (i,j) gets index j*(n+1)+i. For n = 2 there are 9 vertices, and face (0,0) uses 0,
      // 1, 4, 3.
      for (int j = 0; j <= n; j++)
        for (int i = 0; i <= n; i++) m.Vertices.Add(i, j, z);
      for (int j = 0; j < n; j++)
        for (int i = 0; i < n; i++) m.Faces.AddFace(j * (n + 1) + i, j * (n + 1) + i + 1, (j + 1) * (n + 1) + i + 1, (j + 1) * (n + 1) + i);
      return m;
    }

    /// <summary>A closed unit cube mesh at x, faces turned outward.</summary>
    public static Mesh Cube(double x)
    {
      var m = new Mesh();
      // Bits of i give the offsets: bit 0 for x, bit 1 for y, bit 2 for z. So i = 5 is (x+1, 0,
      // 1).
      for (int i = 0; i < 8; i++) m.Vertices.Add(x + (i & 1), (i >> 1) & 1, i >> 2);
      foreach (var f in new[] { (0, 2, 3, 1), (4, 5, 7, 6), (0, 1, 5, 4), (2, 6, 7, 3), (0, 4, 6, 2), (1, 3, 7, 5) })
        m.Faces.AddFace(f.Item1, f.Item2, f.Item3, f.Item4);
      return m;
    }

    /// <summary>Makes the model's view: camera, direction and up, perspective or parallel (1 unit a pixel).</summary>
    public Scenario View(Point3d camera, Vector3d direction, Vector3d up, bool perspective)
    {
      var view = new ViewInfo();
      var vp = view.Viewport;
      vp.SetCameraLocation(camera);
      vp.SetCameraDirection(direction);
      vp.SetCameraUp(up);
      vp.SetFrustum(-500, 500, -500, 500, 1, 1000);
      // The target lies one direction length ahead of the camera, which is also the target
      // distance passed for perspective.
      vp.TargetPoint = camera + direction;
      if (perspective) vp.ChangeToPerspectiveProjection(direction.Length, true, 35);
      Model.AllViews.Add(view);
      return this;
    }

    /// <summary>
    /// A single planar face of area w times h.
    /// </summary>
    public static Brep Rectangle(double w, double h) =>
      Brep.CreateFromSurface(new PlaneSurface(Plane.WorldXY, new Interval(0, w), new Interval(0, h)));

    /// <summary>
    /// A unit box, so it has six faces of area 1.
    /// </summary>
    public static Brep Box => Brep.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1));
  }
}
