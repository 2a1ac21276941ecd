/*
 * Provides Rhino commands that work on meshes and breps in the active document. Some are selection
 * filters: they read a threshold, then select or deselect visible, unlocked objects by area, edge
 * count, face count or missing texture coordinates. The others edit a picked mesh: they strip its
 * texture coordinates, rescale them to a target texel density, or give it a name, layer and
 * material. Each command's constructor stores the instance in its static Instance property. The
 * mesh-geometry edits never change the document's mesh in place; they change a duplicate and
 * replace the document object with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace chick
{
    public class tnRemoveUV : Command
    {
        /// <summary>
        /// Keeps the instance Rhino creates for this command reachable through Instance; the same
        /// pattern repeats in every command below.
        /// </summary>
        public tnRemoveUV()
        {
            Instance = this;
        }

        public static tnRemoveUV Instance { get; private set; }

        public override string EnglishName => "tnRemoveUV";

        /// <summary>
        /// Asks for one mesh, strips the texture coordinates from a copy, and puts the copy into
        /// the document under the selected object's id.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            ObjRef objRef = null;
            using (GetObject go = new GetObject())
            {
                go.SetCommandPrompt("Select mesh to export UV texture");
                go.GeometryFilter = ObjectType.Mesh;
                GetResult getResult = go.Get();
                // Any result other than a picked object, such as Escape, ends the command as
                // Cancel without touching the document.
                if (getResult != GetResult.Object)
                {
                    return Result.Cancel;
                }
                objRef = go.Object(0);
            }

            var mesh = objRef.Mesh();
            if (mesh == null)
            {
                return Result.Cancel;
            }

            // The document's mesh is not edited directly; the duplicate is cleared and becomes the
            // replacement geometry.
            var dupMesh = mesh.DuplicateMesh();
            dupMesh.TextureCoordinates.Clear();
            dupMesh.Compact();

            // Success is returned whether or not Replace succeeds; only the message and the redraw
            // depend on its result.
            if (doc.Objects.Replace(objRef.ObjectId, dupMesh))
            {
                RhinoApp.WriteLine("Delete UV success!");
                doc.Views.Redraw();
            }

            return Result.Success;
        }

    }

    public class tnSelBrepByArea : Command
    {
        public tnSelBrepByArea()
        {
            Instance = this;
        }

        public static tnSelBrepByArea Instance { get; private set; }

        public override string EnglishName => "tnSelBrepByArea";

        /// <summary>
        /// Selects every visible, unlocked single-face brep whose area is strictly below a prompted
        /// limit, testing the objects in parallel.
        /// </summary>
        protected override Result RunCommand(
            RhinoDoc doc,
            RunMode mode)
        {

            var targetArea = 100.0;     // Max brep area

            using (GetNumber getDblArea = new GetNumber())
            {
                // Assign prompt and default value
                getDblArea.SetCommandPrompt("Maximum area of brep");
                getDblArea.SetDefaultNumber(targetArea);

                // Escape or any reply other than a number ends the command as Failure before the
                // document is scanned.
                GetResult got = getDblArea.Get();

                // Check Esc
                if (got != GetResult.Number)
                    return Result.Failure;

                // Get value
                targetArea = getDblArea.Number();
            }

            ObjectEnumeratorSettings objectSettings = new ObjectEnumeratorSettings();
            objectSettings.HiddenObjects = false;
            objectSettings.NormalObjects = true;
            objectSettings.LockedObjects = false;
            objectSettings.ObjectTypeFilter = ObjectType.Brep;

            // ToArray takes a snapshot of the objects so Parallel.For can index them by position.
            var visibleObjects = doc.Objects.GetObjectList(objectSettings).ToArray();
            RhinoApp.WriteLine("Waiting...");

            // There is one slot per object, and each parallel iteration writes only its own index,
            // so no locking is needed; slots of objects that do not match keep the default
            // Guid.Empty.
            var matchedIds = new Guid[visibleObjects.Length];
            System.Threading.Tasks.Parallel.For(0, visibleObjects.Length, i =>
            {
                var brep = visibleObjects[i].Geometry as Brep;

                // Breps with more than one face are never tested, so a polysurface is not selected
                // even when its total area is small.
                if (brep == null || brep.Faces.Count > 1)
                    return;

                // Example: with the default limit 100, a planar face of 8 by 12 (area 96) is
                // selected, but a face of 10 by 10 (area 100) is not, because the test is strict.
                var area = brep.GetArea();

                // Select single-face brep with area below the limit
                if (area < targetArea)
                    matchedIds[i] = visibleObjects[i].Id;
            });

            // Selection happens once, after Parallel.For has returned; objects that did not match
            // keep whatever selection state they had.
            doc.Objects.Select(matchedIds);
            doc.Views.Redraw();
            RhinoApp.WriteLine("Done.");

            return Result.Success;
        }
    }

    public class tnSelBrepByEdgeCount : Command
    {
        public tnSelBrepByEdgeCount()
        {
            Instance = this;
        }

        public static tnSelBrepByEdgeCount Instance { get; private set; }

        public override string EnglishName => "tnSelBrepByEdgeCount";

        /// <summary>
        /// Among visible, unlocked single-face breps, selects those whose edge count equals the
        /// entered number and deselects the rest, in one pass on the calling thread.
        /// </summary>
        protected override Result RunCommand(
            RhinoDoc doc,
            RunMode mode)
        {

            var targetEdge = 4;     // Brep edge count

            using (GetInteger getBrepEdgeCount = new GetInteger())
            {
                // Assign prompt and default value
                getBrepEdgeCount.SetCommandPrompt("Maximum edge count of brep");
                getBrepEdgeCount.SetDefaultInteger(targetEdge);

                // Escape or any reply other than an integer ends the command as Failure.
                GetResult got = getBrepEdgeCount.Get();

                // Check Esc
                if (got != GetResult.Number)
                    return Result.Failure;

                // Get value
                targetEdge = getBrepEdgeCount.Number();
            }

            ObjectEnumeratorSettings objectSettings = new ObjectEnumeratorSettings();
            objectSettings.HiddenObjects = false;
            objectSettings.NormalObjects = true;
            objectSettings.LockedObjects = false;
            objectSettings.ObjectTypeFilter = ObjectType.Brep;

            var visibleObjects = doc.Objects.GetObjectList(objectSettings).ToArray();

            foreach (var rhinoObject in visibleObjects)
            {
                var brep = rhinoObject.Geometry as Brep;

                // Multi-face breps are passed over, as in tnSelBrepByArea, and keep their selection
                // state.
                if (brep == null || brep.Faces.Count > 1)
                    continue;

                // The test is equality, not a maximum: with the default 4, a four-sided face is
                // selected, while faces with three or five edges are deselected.
                rhinoObject.Select(targetEdge == brep.Edges.Count);
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }

    public class tnSelMeshByArea : Command
    {
        public tnSelMeshByArea()
        {
            Instance = this;
        }

        public static tnSelMeshByArea Instance { get; private set; }

        public override string EnglishName => "tnSelMeshByArea";

        /// <summary>
        /// Selects visible, unlocked meshes whose area is at most a prompted limit, computing the
        /// areas in parallel; unlike the brep version, Escape returns Cancel and the limit is
        /// inclusive.
        /// </summary>
        protected override Result RunCommand(
            RhinoDoc doc,
            RunMode mode)
        {
            ObjectEnumeratorSettings objectSettings = new ObjectEnumeratorSettings();
            objectSettings.HiddenObjects = false;
            objectSettings.NormalObjects = true;
            objectSettings.LockedObjects = false;
            objectSettings.ObjectTypeFilter = ObjectType.Mesh;

            // The object list is gathered before the prompt, so it reflects the document as it was
            // when the command started.
            var visibleObjects = doc.Objects.GetObjectList(objectSettings).ToArray();
            var maxArea = 200.0;     // Max mesh area

            using (GetNumber getArea = new GetNumber())
            {
                // Assign prompt and default value
                getArea.SetCommandPrompt("Maximum area of mesh");
                getArea.SetDefaultNumber(maxArea);

                GetResult got = getArea.Get();

                // Check Esc
                if (got != GetResult.Number)
                    return Result.Cancel;

                // Get value
                maxArea = getArea.Number();
            }

            // Parallel slots work as in tnSelBrepByArea: each iteration writes only its own index,
            // and unmatched slots stay Guid.Empty.
            var matchedIds = new Guid[visibleObjects.Length];
            System.Threading.Tasks.Parallel.For(0, visibleObjects.Length, i =>
            {
                var mesh = visibleObjects[i].Geometry as Mesh;
                if (mesh == null)
                    return;

                // Example: with the default 200, a mesh whose area is exactly 200 is selected,
                // because the comparison below is <=.
                var amp = AreaMassProperties.Compute(mesh);
                // If Compute returns null, the area counts as 0, so such a mesh passes any limit
                // of zero or more.
                var area = amp?.Area ?? 0;

                // Select mesh with area not above the limit
                if (area <= maxArea)
                    matchedIds[i] = visibleObjects[i].Id;
            });

            // Only matches are selected; other meshes keep their previous selection state.
            doc.Objects.Select(matchedIds);
            doc.Views.Redraw();
            return Result.Success;
        }

    }

    public class tnSelMeshByFaceCount : Command
    {
        public tnSelMeshByFaceCount()
        {
            Instance = this;
        }

        public static tnSelMeshByFaceCount Instance { get; private set; }

        public override string EnglishName => "tnSelMeshByFaceCount";

        /// <summary>
        /// Selects visible, unlocked meshes with at most the entered number of faces and deselects
        /// the others.
        /// </summary>
        protected override Result RunCommand(
            RhinoDoc doc,
            RunMode mode)
        {

            var numMaxFace = 100;

            ObjectEnumeratorSettings objectSettings = new ObjectEnumeratorSettings();
            objectSettings.HiddenObjects = false;
            objectSettings.NormalObjects = true;
            objectSettings.LockedObjects = false;
            objectSettings.ObjectTypeFilter = ObjectType.Mesh;

            var visibleObjects = doc.Objects.GetObjectList(objectSettings);

            using (GetInteger getFaceCount = new GetInteger())
            {
                // Assign prompt and default value
                getFaceCount.SetCommandPrompt("Maximum face count of mesh");
                getFaceCount.SetDefaultInteger(numMaxFace);

                // Escape or any reply other than an integer ends the command as Failure.
                GetResult got = getFaceCount.Get();

                // Check Esc
                if (got != GetResult.Number)
                    return Result.Failure;

                // Get value
                numMaxFace = getFaceCount.Number();
            }

            foreach (var rhinoObject in visibleObjects)
            {
                var mesh = rhinoObject.Geometry as Mesh;
                // Faces.Count counts each quad as one face, so a mesh of 100 quads passes the
                // default limit of 100 even though it would be 200 triangles.
                var faceCount = mesh.Faces.Count;
                // Passing the comparison to Select both selects matches and deselects meshes that
                // exceed the limit, even if they were selected before.
                rhinoObject.Select(faceCount <= numMaxFace);
            }

            return Result.Success;
        }

    }

    public class tnSelMeshNoUV : Command
    {
        public tnSelMeshNoUV()
        {
            Instance = this;
        }

        public static tnSelMeshNoUV Instance { get; private set; }

        public override string EnglishName => "tnSelMeshNoUV";

        /// <summary>
        /// Selects each visible, unlocked mesh that has no texture coordinates and deselects those
        /// that have some; no prompt is shown.
        /// </summary>
        protected override Result RunCommand(
            RhinoDoc doc,
            RunMode mode)
        {
            ObjectEnumeratorSettings objectSettings = new ObjectEnumeratorSettings();
            objectSettings.HiddenObjects = false;
            objectSettings.NormalObjects = true;
            objectSettings.LockedObjects = false;
            objectSettings.ObjectTypeFilter = ObjectType.Mesh;

            var visibleObjects = doc.Objects.GetObjectList(objectSettings).ToArray();

            for (var i = 0; i < visibleObjects.Length; i++)
            {
                var mesh = visibleObjects[i].Geometry as Mesh;
                visibleObjects[i].Select(mesh.TextureCoordinates.Count == 0);
            }

            doc.Views.Redraw();

            return Result.Success;
        }

    }

    public class tnSetMaterialName : Command
    {
        public tnSetMaterialName()
        {
            Instance = this;
        }

        public static tnSetMaterialName Instance { get; private set; }

        public override string EnglishName => "tnSetMaterialName";

        /// <summary>
        /// Picks one mesh object and hands it to SetName, which does all the prompting and editing;
        /// Escape at the pick returns Failure.
        /// </summary>
        protected override Result RunCommand(
            RhinoDoc doc,
            RunMode mode)
        {

            RhinoObject rhinoObject = null;

            using (GetObject go = new GetObject())
            {
                go.SetCommandPrompt("Select mesh");
                go.GeometryFilter = ObjectType.Mesh;
                GetResult getResult = go.Get();
                if(getResult!= GetResult.Object)
                {
                    return Result.Failure;
                }
                rhinoObject = go.Object(0).Object();
            }

            SetName(rhinoObject, doc);
            doc.Views.Redraw();
            return Result.Success;
        }
        /// <summary>
        /// Puts the object on one of three named layers, asks for a name prefilled from that layer
        /// or from the current name, then assigns the name, a newly added material named after it
        /// and an object colour. Cancelling either dialog returns before the attributes are written
        /// back.
        /// </summary>
        void SetName(RhinoObject rhinoObject, RhinoDoc doc)
        {
            // Changes made to attributes reach the document through the ModifyAttributes call at
            // the end.
            ObjectAttributes attributes = rhinoObject.Attributes;

            List<string> layerNameData = new List<string>()
            {
                "Upper",
                "Tooling",
                "Stitches"
            };
            Rhino.DocObjects.Material mat = doc.Materials.FindIndex(attributes.MaterialIndex);
            Layer layer = doc.Layers[attributes.LayerIndex];

            // Objects already on Upper, Tooling or Stitches skip the dialog; List.Contains
            // compares the names exactly, including case.
            if (!layerNameData.Contains(layer.Name))
            {
                // Hiển thị danh sách Layer và lấy Layer được chọn (hoặc tạo mới)
                var selectedLayer = Rhino.UI.Dialogs.ShowListBox("Chọn Layer", "Danh sách Layer", layerNameData);
                if (selectedLayer == null)
                    return;

                // Tìm hoặc tạo Layer mới
                int layerIndex = doc.Layers.Find((string)selectedLayer, true);
                // When no layer of the chosen name exists, one is added with only its name set,
                // and its new index is used.
                if (layerIndex < 0)
                    layerIndex = doc.Layers.Add(new Layer { Name = (string)selectedLayer });

                // Gán Layer đã chọn hoặc tạo mới vào thuộc tính
                attributes.LayerIndex = layerIndex;
                layer = doc.Layers[layerIndex]; // Cập nhật lại Layer vừa chọn
            }

            // The keys match the three layer names above, so the lookup below needs layer.Name to
            // be one of them.
            var nameModified = new Dictionary<string, string>()
            {
                {"Upper"   ,    "upper__"},
                {"Tooling" ,   "outsole__"},
                {"Stitches" , "_stitches"}
            };

            // An existing object name takes priority; the layer-based prefix applies when the
            // object has no name (null or empty).
            string defaultValue = string.IsNullOrEmpty(attributes.Name) ? nameModified[layer.Name] : attributes.Name;

            // Cancelling here leaves the object's attributes as they were, though any layer added
            // above stays in the document.
            if (!Rhino.UI.Dialogs.ShowEditBox("Set name", "New name:", defaultValue, false, out string newValue))
                return;

            attributes.Name = newValue;
            // Example: entering upper__left gives the material name upper__left_m, which is also
            // printed on success.
            var materialName = newValue + "_m";

            // Each run adds a new white material; the object then takes its material and colour
            // from its own attributes rather than from its layer.
            int materialIdx = doc.Materials.Add(new Rhino.DocObjects.Material { Name = materialName, DiffuseColor = System.Drawing.Color.White });
            attributes.MaterialIndex = materialIdx;
            attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
            attributes.ColorSource = ObjectColorSource.ColorFromObject;
            attributes.ObjectColor = System.Drawing.Color.Teal;

            doc.Objects.ModifyAttributes(rhinoObject.Id, attributes, true);
            // The material name is printed only when CommitChanges reports success.
            if (rhinoObject.CommitChanges())
                RhinoApp.WriteLine(materialName);

        }

    }

    public class tnSetTexelDensity : Command
    {
        public tnSetTexelDensity()
        {
            Instance = this;
        }

        public static tnSetTexelDensity Instance { get; private set; }

        public override string EnglishName => "tnSetTexelDensity";

        /// <summary>
        /// Collects meshes and two option values, then measures each textured mesh's median texel
        /// density in pixels per metre and scales its UVs about their centre so that density
        /// matches the target.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // These locals seed the options: the target density in pixels per metre and the
            // texture size in pixels.
            double globalTargetTD = 7000;
            int globalTextureSize = 2048;

            ObjRef[] selectedObjects = null;

            using (GetObject go = new GetObject())
            {
                go.SetCommandPrompt("Select mesh");
                go.GeometryFilter = ObjectType.Mesh;

                // Thêm tùy chọn
                var optDouble = new OptionDouble(globalTargetTD, 1.0, 20000.0);
                // The option named Area holds the target density, bounded 1 to 20000; the option
                // named Tolerance holds the texture size, bounded 1 to 10000.
                go.AddOptionDouble("Area", ref optDouble);

                var optInteger = new OptionInteger(globalTextureSize, 1, 10000);
                go.AddOptionInteger("Tolerance", ref optInteger);

                bool wasPreSelected = false;

                while (true)
                {
                    // GetMultiple(1, 0) asks for at least one mesh with no upper limit.
                    var result = go.GetMultiple(1, 0);

                    // After an option is changed, the selection settings are adjusted so the
                    // objects picked so far are kept, and the prompt repeats.
                    if (result == GetResult.Option)
                    {
                        // User đã vào phase chọn option
                        // Thiết lập để không bị xóa selection khi vào option phase
                        go.EnablePreSelect(false, true);
                        go.AlreadySelectedObjectSelect = true;
                        go.EnableClearObjectsOnEntry(false);
                        go.DeselectAllBeforePostSelect = false;
                        go.EnableUnselectObjectsOnExit(false);

                        continue;
                    }
                    else if (result == GetResult.Object)
                    {
                        // When the objects came from preselection, preselection is switched off
                        // and the loop prompts again, so the loop only ends with objects picked at
                        // the prompt; wasPreSelected records that an earlier selection existed.
                        if (go.ObjectsWerePreselected)
                        {
                            wasPreSelected = true;

                            // Ngăn xóa các đối tượng đã chọn khi bước vào tùy chọn
                            go.EnablePreSelect(false, true);
                            go.AlreadySelectedObjectSelect = true;
                            go.EnableClearObjectsOnEntry(false);
                            go.DeselectAllBeforePostSelect = false;
                            go.EnableUnselectObjectsOnExit(false);

                            continue;
                        }
                        else
                        {
                            break;
                        }

                    }
                    else
                    {
                        // Escape or any other result cancels before any mesh is changed.
                        return Result.Cancel;
                    }
                }

                // Nếu trước đó có lựa chọn trước, bỏ chọn chúng
                if (wasPreSelected)
                {
                    // Deselects the objects returned by the final GetMultiple so they are not left
                    // selected after the command.
                    for (int i = 0; i < go.ObjectCount; i++)
                    {
                        var obj = go.Object(i).Object();
                        if (obj != null)
                            obj.Select(false);
                    }
                    doc.Views.Redraw();
                }

                selectedObjects = go.Objects();

                // Ghi lại giá trị cho lần sử dụng sau
                globalTargetTD = optDouble.CurrentValue;
                globalTextureSize = optInteger.CurrentValue;
            }

            // Tính toán hệ số chuyển đổi đơn vị từ Rhino về mét
            double unitScale = GetUnitScaleToMeter(doc);

            int processedCount = 0;

            foreach (var objRef in selectedObjects)
            {
                var mesh = objRef.Mesh();
                // Meshes without texture coordinates have nothing to measure or scale and are left
                // untouched.
                if (mesh == null || mesh.TextureCoordinates.Count == 0)
                {
                    continue;
                }

                // All edits go to this duplicate, which then replaces the document object under
                // the same id.
                Mesh dupMesh = mesh.DuplicateMesh();
                
                // clone texture coordinate
                dupMesh.TextureCoordinates.SetTextureCoordinates(mesh.TextureCoordinates.ToArray());

                // Tính mật độ texel trung vị
                double currentTD = ComputeTexelDensity(dupMesh, globalTextureSize, unitScale);
                // Prints each mesh's measured density before it is scaled.
                RhinoApp.WriteLine(currentTD.ToString());
                // A density of 0 means no edge gave a usable value, so the mesh is skipped and not
                // counted. Example: with the defaults 7000 and 2048, a median of 1024 px/m gives a
                // factor of about 6.84; density grows in step with UV length, so scaling every UV
                // by that factor brings the median to 7000.
                if (currentTD <= 0.0) continue;

                // độ chênh lệch
                double scaleFactor = globalTargetTD / currentTD;

                // scale UV
                ScaleUV(dupMesh, scaleFactor);

                dupMesh.Compact();

                // processedCount counts each mesh that reaches Replace, whatever Replace returns.
                doc.Objects.Replace(objRef.ObjectId, dupMesh);
                doc.Views.Redraw();
                processedCount++;
            }

            doc.Views.Redraw();
            RhinoApp.WriteLine($"Set Texel Density done for {processedCount} mesh(es).");

            return Result.Success;
        }

        /// <summary>
        /// Measures texel density as texture pixels per metre of mesh edge, and returns the median
        /// of all positive samples, or 0 when there are none.
        /// </summary>
        private double ComputeTexelDensity(Mesh mesh, int textureSize, double unitScaleToMeter)
        {
            var values = new List<double>();

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                MeshFace face = mesh.Faces[i];
                // A triangle contributes its three edges; a quad contributes five, its four sides
                // plus the C-A diagonal. Edges shared by neighbouring faces are sampled once per
                // face.
                AddTriangleValue(face.A, face.B);
                AddTriangleValue(face.B, face.C);
                AddTriangleValue(face.C, face.A);

                if (face.IsQuad)
                {
                    AddTriangleValue(face.C, face.D);
                    AddTriangleValue(face.D, face.A);
                }

                // This local function samples one edge and reads the texture coordinate at the
                // same index as each vertex.
                void AddTriangleValue(int index1, int index2)
                {
                    Point3f v1 = mesh.Vertices[index1];
                    Point3f v2 = mesh.Vertices[index2];

                    // Convert to meter
                    double worldLength = v1.DistanceTo(v2) * unitScaleToMeter;
                    // Degenerate edges are skipped so the division below never uses a zero length.
                    if (worldLength <= RhinoMath.ZeroTolerance)
                        return;

                    Point2f uv1 = mesh.TextureCoordinates[index1]; // Current UV 0~1
                    Point2f uv2 = mesh.TextureCoordinates[index2];
                    double uvLength = uv1.DistanceTo(uv2);

                    // Convert to pixel
                    double uvPixels = uvLength * textureSize;

                    // Example: in a millimetre model, an edge of 500 units is 0.5 m; a UV length
                    // of 0.25 on a 2048 texture is 512 pixels, giving 1024 px/m.
                    double td = uvPixels / worldLength;
                    // Edges whose UV endpoints coincide give 0 and are left out of the median.
                    if (td > 0)
                        values.Add(td);
                }
            }

            if (values.Count == 0)
                return 0.0;

            // For even counts the upper middle is taken: 4 samples return index 2, and 5 samples
            // also return index 2, the true middle.
            values.Sort();
            // median
            return values[values.Count / 2];
        }

        /// <summary>
        /// Scales every texture coordinate about the centre of the UV bounding box, so the UV
        /// layout grows or shrinks in place instead of drifting away from the origin. Example: with
        /// centre (0.5, 0.5), coordinate (0.75, 0.5) and scale 2, the result is (1.0, 0.5).
        /// </summary>
        private void ScaleUV(Mesh mesh, double scale)
        {
            BoundingBox bbox = GetUVBoundingBox(mesh);
            Point3d center = bbox.Center;

            for (int i = 0; i < mesh.TextureCoordinates.Count; i++)
            {
                Point2f uv = mesh.TextureCoordinates[i];

                // Convert to pivot center
                float u = (float)((uv.X - center.X) * scale + center.X);
                float v = (float)((uv.Y - center.Y) * scale + center.Y);

                mesh.TextureCoordinates[i] = new Point2f(u, v);
            }
        }
        /// <summary>
        /// Returns the factor that turns a length in model units into metres, for example 0.001 for
        /// millimetres, so densities come out in pixels per metre whatever the document units.
        /// </summary>
        private double GetUnitScaleToMeter(RhinoDoc doc)
        {
            switch (doc.ModelUnitSystem)
            {
                // if Meter -> unit = 1.0
                case UnitSystem.Meters:
                    return 1.0;
                
                case UnitSystem.Centimeters:
                    return 0.01;
                case UnitSystem.Millimeters:
                    return 0.001;
                
                default:
                    // Otherwise, uses Rhino API
                    return RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Meters);
            }
        }


        /// <summary>
        /// Returns the minimum and maximum texture coordinates as a flat box at Z = 0, and ScaleUV
        /// uses only its X and Y. RunCommand skips meshes without coordinates, so the loop always
        /// sees at least one point.
        /// </summary>
        private BoundingBox GetUVBoundingBox(Mesh mesh)
        {
            double minU = double.MaxValue, minV = double.MaxValue;
            double maxU = double.MinValue, maxV = double.MinValue;

            foreach (Point2f tc in mesh.TextureCoordinates)
            {
                if (tc.X < minU) minU = tc.X;
                if (tc.Y < minV) minV = tc.Y;
                if (tc.X > maxU) maxU = tc.X;
                if (tc.Y > maxV) maxV = tc.Y;
            }

            return new BoundingBox(new Point3d(minU, minV, 0), new Point3d(maxU, maxV, 0));
        }
    }
}
