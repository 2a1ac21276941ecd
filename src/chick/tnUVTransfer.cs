/*
 * Copies texture coordinates from a source mesh onto a target mesh with matching counts. The user
 * picks the target first and then the source. The command checks that vertex, face and
 * topology-vertex counts match, and that the source has one UV per vertex. It then writes the
 * source UVs onto a duplicate of the target, which replaces the target in the document.
 */
using System;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Linq;

namespace chick
{
    public class tnUVTransfer : Command
    {
        public tnUVTransfer()
        {
            Instance = this;
        }

        public static tnUVTransfer Instance { get; private set; }

        public override string EnglishName => "tnUVTransfer";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            ObjRef targetRef;
            using (var targetGet = new GetObject())
            {
                targetGet.SetCommandPrompt("Select mesh to change");
                targetGet.GeometryFilter = ObjectType.Mesh;
                if (targetGet.Get() != GetResult.Object)
                    return Result.Failure;
                targetRef = targetGet.Object(0);
            }

            ObjRef sourceRef;
            using (var sourceGet = new GetObject())
            {
                sourceGet.SetCommandPrompt("Select source mesh (has UV)");
                sourceGet.GeometryFilter = ObjectType.Mesh;
                // Objects selected before the command can't satisfy this pick, so the user must
                // actively pick the source.
                sourceGet.DisablePreSelect();
                if (sourceGet.Get() != GetResult.Object)
                    return Result.Failure;
                sourceRef = sourceGet.Object(0);
            }

            var targetMesh = targetRef.Mesh();
            var sourceMesh = sourceRef.Mesh();

            if (targetMesh is null || sourceMesh is null)
            {
                RhinoApp.WriteLine("Null");
                return Result.Failure;
            }

            // Topology is judged only by these three counts. UVs are then copied by vertex index:
            // target vertex i gets source vertex i's UV.
            if (targetMesh.Vertices.Count != sourceMesh.Vertices.Count ||
                targetMesh.Faces.Count != sourceMesh.Faces.Count ||
                targetMesh.TopologyVertices.Count != sourceMesh.TopologyVertices.Count)
            {
                RhinoApp.WriteLine("Meshes must have identical topology");
                return Result.Failure;
            }

            // A mesh with no UVs has zero texture coordinates and stops here.
            if (sourceMesh.TextureCoordinates.Count != sourceMesh.Vertices.Count)
            {
                RhinoApp.WriteLine("Source mesh has no valid UVs");
                return Result.Failure;
            }

            // The duplicate carries the edit and is swapped into the document through Replace.
            var newMesh = targetMesh.DuplicateMesh();
            newMesh.TextureCoordinates.Clear();
            newMesh.TextureCoordinates.SetTextureCoordinates(sourceMesh.TextureCoordinates.ToArray());

            doc.Objects.Replace(targetRef, newMesh);
            doc.Views.Redraw();

            RhinoApp.WriteLine("UV transfer success!");
            return Result.Success;
        }
    }
}
