/*
 * Replaces each picked curve or SubD with pieces that carry the original's attributes, then
 * deletes the original. Curves are split at segment joints where the tangent turns by more than 30
 * degrees. SubDs are split into separate parts by exploding their control-net mesh at unwelded
 * edges and rebuilding a SubD from each part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;

namespace chick
{
    public class tnExplode : Command
    {
        public tnExplode()
        {
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static tnExplode Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "tnExplode";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            ObjRef[] objs;
            using (var go = new GetObject())
            {
                go.SetCommandPrompt("Select object(s)");
                go.GeometryFilter = ObjectType.Curve | ObjectType.SubD;
                // Whole objects only, so the SubD and curve getters below work on complete
                // geometry rather than on edges or faces.
                go.SubObjectSelect = false;
                if (go.GetMultiple(1, 0) != GetResult.Object)
                    return Result.Cancel;
                objs = go.Objects();
            }

            foreach (var objRef in objs)
            {
                var geo = objRef.Geometry();
                if (geo.ObjectType == ObjectType.Curve)
                {
                    var segs = ExplodeCurve(objRef.Curve());
                    if (segs == null) continue;
                    // When no kink is found, the array holds only the input curve, so the object
                    // is replaced by a curve with the same shape.
                    foreach (var s in segs) doc.Objects.AddCurve(s, objRef.Object().Attributes);
                    doc.Objects.Delete(objRef, false);
                }
                else if (geo.ObjectType == ObjectType.SubD)
                {
                    var pieces = ExplodeSubd(objRef.SubD());
                    // Null means the SubD forms a single part or could not be rebuilt, and the
                    // object is then left in place.
                    if (pieces == null) continue;
                    foreach (var p in pieces) doc.Objects.AddSubD(p, objRef.Object().Attributes);
                    doc.Objects.Delete(objRef, false);
                }
            }

            doc.Views.Redraw();
            return Result.Success;
        }

        /// <summary>
        /// Finds kinks only at segment ends. Each end point is projected back onto the whole curve,
        /// and the tangents just before and after it are compared. A turn larger than
        /// thresholdDegrees marks a split parameter. A curve with one segment is returned
        /// unchanged.
        /// </summary>
        Curve[] ExplodeCurve(Curve curve, double thresholdDegrees = 30.0)
        {
            var segments = curve.DuplicateSegments();
            if (segments.Length <= 1) return new[] { curve };

            var kinks = new List<double>();
            const double eps = 1e-6;
            List<Point3d> kinkPoints = new List<Point3d>();
            foreach (var seg in segments)
            {
                Point3d epPoint = seg.PointAtEnd;
                kinkPoints.Add(epPoint);
                double t;
                if (!curve.ClosestPoint(epPoint, out t)) continue;
                // The sampling step is a millionth of the domain length, so it scales with the
                // curve's parameterisation.
                double eps2 = eps * curve.Domain.Length;
                // Near either end the sample wraps to the other end. For a domain [0,10] and t=10,
                // tp becomes 0.00001, so the end tangent is compared with the start tangent.
                double tm = (t - eps2 < curve.Domain.Min) ? curve.Domain.Max - eps2 : t - eps2;
                double tp = (t + eps2 > curve.Domain.Max) ? curve.Domain.Min + eps2 : t + eps2;
                var tanBefore = curve.TangentAt(tm);
                var tanAfter = curve.TangentAt(tp);
                double rad = Vector3d.VectorAngle(tanBefore, tanAfter);
                double deg = RhinoMath.ToDegrees(rad);
                if (deg > thresholdDegrees) kinks.Add(t);
            }

            // Joints that project to the same parameter are kept once, and the list is sorted in
            // ascending order for Split.
            List<double> sortedKinks = kinks.Distinct().OrderBy(x => x).ToList();
            if (sortedKinks.Count == 0)
            {
                return new[] { curve };
            }

            Curve[] pieces = curve.Split(sortedKinks);
            // If splitting gives nothing, the original curve is returned so the caller still has
            // geometry to add back.
            return (pieces != null && pieces.Length > 0) ? pieces : new[] { curve };
        }

        /// <summary>
        /// Works on the SubD's control net as a mesh: exploding at unwelded edges separates the
        /// parts, and each part becomes a new SubD.
        /// </summary>
        Rhino.Geometry.SubD[] ExplodeSubd(Rhino.Geometry.SubD subd)
        {
            var baseMesh = Rhino.Geometry.Mesh.CreateFromSubDControlNet(subd);
            var separated = baseMesh.ExplodeAtUnweldedEdges();
            if (separated == null || separated.Length <= 1) return null;

            var result = new List<Rhino.Geometry.SubD>();
            foreach (var msh in separated)
            {
                // Compact removes vertices a part no longer uses before it is converted back.
                msh.Compact();
                var newSubd = Rhino.Geometry.SubD.CreateFromMesh(msh);
                if (newSubd != null) result.Add(newSubd);
            }
            return result.Count > 0 ? result.ToArray() : null;
        }
    }
}
