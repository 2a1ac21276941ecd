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
    /// <summary>
    /// Subdivides selected SubDs from 0 to 5 times, then adds the result as a SubD or as a mesh
    /// from the control net, with an option to keep the originals.
    /// </summary>
    public class tnSubDSmooth : Command
    {
        public tnSubDSmooth()
        {
            Instance = this;
        }

        public static tnSubDSmooth Instance { get; private set; }

        public override string EnglishName => "tnSubDSmooth";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
             // Biến giá trị mặc định
            int subdivideLevel = 2;

            // Lấy đối tượng
            ObjRef[] objRefs;
            try
            {
                using (var go = new GetObject())
                {
                    go.SetCommandPrompt("Select SubD object(s)");
                    go.GeometryFilter = ObjectType.SubD;
                    if (go.GetMultiple(1, 0) != GetResult.Object)
                        return Result.Cancel;
                    objRefs = go.Objects();
                }

                // The box centre serves as the anchor of the rubber-band line that sets the level
                // by dragging.
                BoundingBox fullBbox = BoundingBox.Empty;
                foreach (var objRef in objRefs)
                    fullBbox.Union(objRef.Geometry().GetBoundingBox(true));

                Point3d centroid = fullBbox.Center;

                // Tạo toggle option
                var optToggleOutput = new OptionToggle(false, "Mesh", "SubD");
                var optToggleCopy = new OptionToggle(true, "No", "Yes");

                GetResult get_rc;
                using (GetPoint get_pt = new GetPoint())
                {
                    get_pt.AcceptNumber(true, false);
                    get_pt.AcceptNothing(true);
                    get_pt.SetCommandPrompt("Level of subdivide");

                    get_pt.AddOptionToggle("Output", ref optToggleOutput);
                    get_pt.AddOptionToggle("Copy", ref optToggleCopy);

                    get_pt.FullFrameRedrawDuringGet = true;
                    get_pt.DrawLineFromPoint(centroid, false);
                    int dragLevel = 0;
                    get_pt.DynamicDraw += (s, e) =>
                    {
                        // Tính toán số nguyên từ khoảng cách
                        Point2d start = e.Viewport.WorldToClient(centroid);
                        Point2d current = e.Viewport.WorldToClient(e.CurrentPoint);
                        // Every 300 screen pixels from the centre adds one level, rounded to the
                        // nearest and limited to 0..5.
                        int steps = (int)Math.Round(start.DistanceTo(current) / 300.0);
                        dragLevel = Clamp(steps, 0, 5);

                        Point3d lineMidPoint = centroid + (e.CurrentPoint - centroid) * 0.5;
                        // Vẽ giá trị số nguyên dưới con trỏ
                        e.Display.Draw2dText(dragLevel.ToString(), Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor, e.Viewport.WorldToClient(lineMidPoint), true, dragLevel * 20);
                    };

                    while (true)
                    {
                        // The last chosen level is set again as the default on each prompt;
                        // pressing Enter with nothing takes it.
                        get_pt.SetDefaultInteger(subdivideLevel);
                        get_rc = get_pt.Get();

                        if (get_rc == GetResult.Number)
                        {
                            // Người dùng nhập trực tiếp số nguyên từ bàn phím
                            subdivideLevel = Clamp((int)get_pt.Number(), 0, 5);
                            break;
                        }

                        if (get_rc == GetResult.Point)
                        {
                            // Người dùng click chọn điểm: dùng giá trị tính từ khoảng cách
                            subdivideLevel = dragLevel;
                            break;
                        }

                        if (get_rc == GetResult.Option)
                            continue;

                        if (get_rc == GetResult.Nothing)
                            break;

                        return Result.Cancel;
                    }
                }
                // Deselect original objects
                doc.Objects.UnselectAll();

                Rhino.UI.StatusBar.ShowProgressMeter(0, objRefs.Length, "Processing SubDs...", true, true);

                // Tạo SubDs mới
                for (int i = 0; i < objRefs.Length; i++)
                {
                    var originalSubD = objRefs[i].SubD();
                    if (originalSubD == null)
                        continue;

                    // Duplicate
                    var newSubD = originalSubD.Duplicate() as SubD;
                    if (subdivideLevel > 0)
                        newSubD.Subdivide(subdivideLevel);
                    // Without Copy the result takes the original's place, so it keeps its attributes.
                    var attributes = optToggleCopy.CurrentValue ? null : objRefs[i].Object().Attributes;

                    if (optToggleOutput.CurrentValue)
                    {
                        doc.Objects.AddSubD(newSubD, attributes);
                    }
                    else
                    {
                        // The mesh comes from the subdivided control net, not from the limit
                        // surface.
                        var mesh = Mesh.CreateFromSubDControlNet(newSubD);
                        doc.Objects.AddMesh(mesh, attributes);
                    }

                    Rhino.UI.StatusBar.UpdateProgressMeter(i + 1, true);
                    // Lets the progress meter update during long loops.
                    RhinoApp.Wait();
                }

                if (!optToggleCopy.CurrentValue)
                {
                    // The originals are deleted only after all results have been added.
                    foreach (var objRef in objRefs)
                        doc.Objects.Delete(objRef.ObjectId, true);
                }
                
            }
            finally
            {
                Rhino.UI.StatusBar.HideProgressMeter();
                doc.Views.Redraw();
            }

            return Result.Success;
        }
        /// <summary>
        /// Cố định giá trị của một số nguyên trong khoảng từ min đến max.
        /// </summary>
        /// <param name="value">Giá trị đầu vào</param>
        /// <param name="min">Giá trị nhỏ nhất cho phép</param>
        /// <param name="max">Giá trị lớn nhất cho phép</param>
        /// <returns>Số nguyên sau khi đã được kẹp trong khoảng [min, max]</returns>
        public static int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
