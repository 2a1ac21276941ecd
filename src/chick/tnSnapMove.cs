/*
 * Moves the selected objects, or with the Copy option duplicates them, by a translation snapped to
 * a 100-unit grid on the active construction plane. The offset runs from the centre of the
 * selection's combined bounding box to a picked point. GetVector100mmSnapped rounds the CPlane X
 * and Y parts of that offset to multiples of 100 and drops any part along the plane's normal.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Display;
using Rhino.DocObjects;

namespace chick
{
    public class tnSnapMove : Command
    {
        public tnSnapMove()
        {
            Instance = this;
        }

        public static tnSnapMove Instance { get; private set; }

        public override string EnglishName => "tnSnapMove";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Objects must already be selected; with none, the command cancels without prompting.
            var selObjects = doc.Objects.GetSelectedObjects(true, false).ToArray();
            if (selObjects.Length == 0)
            {
                RhinoApp.WriteLine("Was not objects selected. Cancel!");
                return Result.Cancel;
            }
            BoundingBox bbox = BoundingBox.Empty;
            foreach (var obj in selObjects)
                bbox.Union(obj.Geometry.GetBoundingBox(true));
            Point3d center = bbox.Center;

            // The construction plane is read once here, from the active view, and it fixes the
            // snap axes.
            Plane cPlaneStart = doc.Views.ActiveView.ActiveViewport.ConstructionPlane();
            Vector3d snappedVector = Vector3d.Zero;
            bool optCopy = false;

            using (GetPoint gp = new GetPoint())
            {
                gp.SetCommandPrompt("Click to move (Snapped to 100 unit CPlane)");
                gp.DrawLineFromPoint(bbox.Center, true);

                // Add toggle option
                OptionToggle optCopyToggle = new OptionToggle(optCopy, "Off", "On");
                gp.AddOptionToggle("Copy", ref optCopyToggle);

                
                while (true)
                {
                    GetResult getResult = gp.Get();
                    // Changing the Copy toggle re-prompts; only a picked point leaves the loop,
                    // and anything else cancels.
                    if (getResult == GetResult.Option)
                    {
                        continue;
                    }
                    else if (getResult == GetResult.Point)
                    {
                        break;
                    }
                    else
                    {
                        return Result.Cancel;
                    }
                }

                // Retrieve the user's choice
                optCopy = optCopyToggle.CurrentValue;
            
                Point3d endPoint = gp.Point();
                snappedVector =  GetVector100mmSnapped(center, endPoint, cPlaneStart);

            }

            var xf = Transform.Translation(snappedVector);
            
            // The same snapped translation is applied to every selected object, so their layout
            // relative to each other is kept.
            for (int i = 0, count = selObjects.Length; i < count; i++)
            {
                if (optCopy)
                {
                    // Duplicate and transform
                    var geom = selObjects[i].Geometry.Duplicate();
                    geom.Transform(xf);
                    doc.Objects.Add(geom, selObjects[i].Attributes);
                }
                else
                    doc.Objects.Transform(selObjects[i], xf, true);
            }

            doc.Views.Redraw();
            return Result.Success;
        }
        /// <summary>
        /// Rounds each CPlane component to the nearest multiple of 100, with halves going up: dx
        /// 149 gives 100, dx 50 gives 100, dx -151 gives -200 and dx -150 gives -100. Start and end
        /// are compared in plane coordinates, so the plane's origin cancels out.
        /// </summary>
        private Vector3d GetVector100mmSnapped(Point3d startPoint, Point3d endPoint, Plane cplane)
        {
            // Chuyển sang tọa độ local của CPlane
            cplane.RemapToPlaneSpace(startPoint, out Point3d start);
            cplane.RemapToPlaneSpace(endPoint, out Point3d end);

            double dx = end.X - start.X;
            double dy = end.Y - start.Y;

            // Snap xuống bội số gần nhất của 100
            double snappedX = Math.Floor((dx+ 50)/100) * 100;
            double snappedY = Math.Floor((dy+ 50)/100) * 100;

            // Đưa vector trở lại World
            Vector3d result = cplane.XAxis * snappedX + cplane.YAxis * snappedY;
            return result;
        }
    }
}
