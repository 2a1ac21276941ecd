/*
 * Adds a flat mesh that lays out a picked mesh's texture coordinates as geometry. Vertex i sits at
 * (u,v,0) from texture coordinate i, and the original faces are reused unchanged. The command
 * fails if the pick is cancelled, yields no mesh, or the mesh has no texture coordinates.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;

namespace chick
{
    public class tnExtractUV : Command
    {
        public tnExtractUV()
        {
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static tnExtractUV Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "tnExtractUV";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            ObjRef objRef;
            using (var go = new GetObject())
            {
                go.SetCommandPrompt("Select mesh to export UV texture");
                go.GeometryFilter = ObjectType.Mesh;
                var res = go.Get();
                if (res != GetResult.Object) return Result.Failure;
                 objRef = go.Object(0);
            }

            var uvMesh = objRef.Mesh();
            if (uvMesh == null) return Result.Failure;
            
            if (uvMesh.TextureCoordinates.Count == 0) return Result.Failure;

            var flatMesh = new Mesh();
            // 2D 좌표
            foreach (var t in uvMesh.TextureCoordinates)
            {
                // Vertices are added in texture-coordinate order, so vertex index i matches
                // texture coordinate i, which lets the original faces' vertex indices be reused.
                var p = new Point3d(t.X, t.Y, 0);
                flatMesh.Vertices.Add(p);
                flatMesh.TextureCoordinates.Add(t);
            }

            // 원본과 동일한 인덱스를 사용하는 면 추가
            foreach (var f in uvMesh.Faces)
            {
                flatMesh.Faces.AddFace(f);
            }

            // Normals are computed after all faces exist, and Compact then drops vertices that no
            // face uses.
            flatMesh.Normals.ComputeNormals();
            flatMesh.Compact();

            doc.Objects.AddMesh(flatMesh);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
