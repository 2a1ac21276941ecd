/*
 * Spaces selected control points evenly along a chosen base curve. Each picked grip is matched to
 * the same-index grip from its owner. The grips are ordered by their position along a copy of the
 * curve, starting from the first picked grip. Each one is then moved to an equal division point,
 * and the change is applied to every owner object once.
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
using System.Runtime.InteropServices;

namespace chick
{
    public class tnGripsToCurve : Command
    {
        public tnGripsToCurve()
        {
            Instance = this;
        }


        public static tnGripsToCurve Instance { get; private set; }
        
        public override string EnglishName => "tnGripsToCurve";
        
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            using var getGrips = new GetObject();
            getGrips.SetCommandPrompt("Select control points (grips)");
            getGrips.GeometryFilter = ObjectType.Grip;
            // The result is not checked; with nothing picked, ObjectCount is 0 and the count check
            // below cancels.
            getGrips.GetMultiple(1, 0);

            var selectedGrips = new List<GripObject>();
            for (int i = 0; i < getGrips.ObjectCount; i++)
            {
                if (getGrips.Object(i).Object() is GripObject grip)
                {
                    var owner = doc.Objects.FindId(grip.OwnerId);
                    if (owner == null)
                        continue;
                    // Grips are switched on so that GetGrips returns the owner's grip objects.
                    if (!owner.GripsOn)
                        owner.GripsOn = true;
                    var allGrips = owner.GetGrips();
                    foreach (var g in allGrips)
                    {
                        // The owner's grip with the same index is the one that gets moved and is
                        // later committed by GripUpdate.
                        if (g.Index == grip.Index)
                        {
                            selectedGrips.Add(g);
                            break;
                        }
                    }
                }
            }

            // At least two grips are needed to space anything.
            if (selectedGrips.Count < 2)
                return Result.Cancel;

            RhinoGet.GetOneObject("Select base curve (circle)", false, ObjectType.Curve, out var objCrv);
            if (objCrv == null)
                return Result.Cancel;
            Curve baseCrv = objCrv.Curve();
            if (baseCrv == null)
                return Result.Cancel;
            // The copy lets the seam move without changing the curve in the document.
            baseCrv = baseCrv.DuplicateCurve();

            baseCrv.ClosestPoint(selectedGrips[0].CurrentLocation, out var t0);
            // For a closed curve, the start point moves to the spot nearest the first grip, so
            // that grip ends up on the first division point.
            baseCrv.ChangeClosedCurveSeam(t0);

            double domainLength = baseCrv.Domain.Length;
            // Measured again because moving the seam changes the parameters.
            baseCrv.ClosestPoint(selectedGrips[0].CurrentLocation, out var ts0);

            var sortedGrips = selectedGrips
                .Select(g =>
                {
                    baseCrv.ClosestPoint(g.CurrentLocation, out var t);

                    // Offsets are taken forward from the first grip and wrap past the seam. With a
                    // domain [0,10], ts0=9 and t=2, delta is -7 plus 10, which gives 3.
                    var delta = t - ts0;
                    if (delta < 0) delta += domainLength;
                    return (grip: g, t: t, delta: delta);
                })
                .OrderBy(x => x.delta)
                .ToList();

            // A closed curve with n grips needs n divisions to give n distinct points. An open
            // curve needs n-1 divisions so both ends are included; for example, 4 grips give 3
            // spans and 4 points.
            int divCount = baseCrv.IsClosed ? sortedGrips.Count : sortedGrips.Count - 1;
            var ts = baseCrv.DivideByCount(divCount, true);
            if (ts == null)
                return Result.Cancel;

            var newPts = ts.Select(t => baseCrv.PointAt(t)).ToList();
            for (int i = 0; i < sortedGrips.Count; i++)
            {
                // The i-th grip in curve order takes the i-th division point.
                sortedGrips[i].grip.CurrentLocation = newPts[i];
            }

            // The set keeps one entry per owner, so owners with several grips are updated once.
            var objIds = new HashSet<Guid>();
            foreach (var item in sortedGrips)
                objIds.Add(item.grip.OwnerId);

            foreach (var id in objIds)
            {
                var rhObj = doc.Objects.FindId(id);
                if (rhObj != null)
                    doc.Objects.GripUpdate(rhObj, true);
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
