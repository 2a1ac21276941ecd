/*
 * Recolours selected objects by setting each one's own display colour. A get-object loop lets the
 * user switch the Option list until objects are picked, and the chosen mode then decides the
 * colour. That colour can be random per object, one random colour for all, picked in a dialog,
 * copied from another object, or derived from each object's bounding-box diagonal. Every path ends
 * in ApplyColor, which switches the object to its own colour and commits the change. One random
 * generator is shared by all modes.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry;
using Rhino.UI;
using System.Drawing;

namespace chick
{
    public class tnColorObjects : Command
    {
        /// <summary>
        /// A single static generator, so colours drawn one after another in a loop come from one
        /// sequence.
        /// </summary>
        private static readonly Random _random = new Random();
        public tnColorObjects() 
        {
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static tnColorObjects Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "tnColorObjects";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Option option = Option.OneByOne;
            ObjRef[] objs;
            using (var go = new GetObject())
            {
                go.SetCommandPrompt("Select object(s)");
                go.GeometryFilter = ObjectType.AnyObject;
                // The returned index identifies this option when GetMultiple reports an option
                // click.
                int index = go.AddOptionEnumList("Option", option);
                // Option clicks update the mode and prompt again. Picking objects leaves the loop,
                // and any other result (cancel, nothing) ends the command.
                for (;;)
                {
                    // At least one object is required, and a maximum of 0 puts no upper limit on
                    // the count.
                    var res = go.GetMultiple(1, 0);
                    if (res == GetResult.Option)
                    {
                        var optionResult = go.Option();
                        if (optionResult != null && optionResult.Index == index)
                            option = (Option)optionResult.CurrentListOptionIndex;
                        continue;
                    }
                    if (res == GetResult.Object) break;
                    return Result.Cancel;
                }
                objs = go.Objects();
            }

            switch (option)
            {
                case Option.OneByOne:
                    // A new colour is drawn for each object, so each object can get a different
                    // colour.
                    foreach (var obj in objs) ApplyColor(obj, GetRandomColor());
                    break;
                case Option.AllByOne:
                    var col = GetRandomColor();
                    foreach (var obj in objs) ApplyColor(obj, col);
                    break;
                case Option.Pick:
                    // Green is only the colour the dialog opens with; if the dialog is cancelled,
                    // nothing changes.
                    Color pick = Color.Green;
                    if (Dialogs.ShowColorDialog(ref pick))
                    {
                        foreach (var obj in objs) ApplyColor(obj, pick);
                    }
                    break;
                case Option.FromObject:
                    ApplyFromObject(doc, objs);
                    break;
                case Option.ByArea:
                    ColorByArea(objs);
                    break;
                case Option.ByArea2:
                    ColorByArea2(objs);
                    break;
            }
            doc.Views.Redraw();
            return Result.Success;
        }

        /// <summary>
        /// Setting the colour source to the object is what makes the stored colour show instead of
        /// the layer or another source. CommitChanges writes the attributes back to the document. A
        /// reference that no longer resolves is skipped.
        /// </summary>
        static void ApplyColor(ObjRef objRef, Color color)
        {
            var rhObj = objRef.Object();
            if (rhObj == null) return;
            var attr = rhObj.Attributes;
            attr.ColorSource = ObjectColorSource.ColorFromObject;
            attr.ObjectColor = color;
            rhObj.CommitChanges();
        }

        /// <summary>
        /// Next(256) yields 0..255 for each channel, and this FromArgb overload gives an opaque
        /// colour.
        /// </summary>
        static Color GetRandomColor() =>
            Color.FromArgb(_random.Next(256), _random.Next(256), _random.Next(256));

        /// <summary>
        /// Asks for a second object whose visible colour is copied to all targets. If that prompt
        /// is cancelled, the targets are left as they are.
        /// </summary>
        static void ApplyFromObject(RhinoDoc doc, ObjRef[] targets)
        {
            ObjRef srcRef;
            using (var go = new GetObject())
            {
                go.SetCommandPrompt("Select source object");
                // The targets picked before are still selected; without this the source prompt
                // would take one of them.
                go.DisablePreSelect();
                if (go.Get() != GetResult.Object) return;
                srcRef = go.Object(0);
            }

            var rhSrc = srcRef.Object();
            var attr = rhSrc.Attributes;
            // A layer-coloured source gives its layer's colour; any other source falls back to the
            // colour stored on the object.
            var color = attr.ColorSource == ObjectColorSource.ColorFromLayer
                ? doc.Layers[attr.LayerIndex].Color
                : attr.ObjectColor;
            foreach (var t in targets) ApplyColor(t, color);
        }

        /// <summary>
        /// The order here is the order in the command-line list and fixes the index cast in
        /// RunCommand.
        /// </summary>
        private enum Option { OneByOne, AllByOne, Pick, FromObject, ByArea, ByArea2 }

        /// <summary>
        /// Shades by bounding-box diagonal from cyan to red. frac is diag/3 clamped to 0..100, red
        /// is 255*frac/100, and green and blue are 255 minus that. For example, diag 150 gives frac
        /// 50, red 127 and the colour (127,128,128). A diagonal of 300 or more gives pure red, and
        /// 0 gives (0,255,255).
        /// </summary>
        private static void ColorByArea(ObjRef[] objs)
        {
            foreach (var o in objs)
            {
                GeometryBase geo = o.Object()?.Geometry;
                if (geo == null)
                {
                    continue;
                }
                // Objects without geometry or with an invalid box, such as empty geometry, are
                // skipped and keep their colour.
                BoundingBox bbox = geo.GetBoundingBox(true);
                if (!bbox.IsValid)
                {
                    continue;
                }
                double diag = bbox.Min.DistanceTo(bbox.Max);
                double frac = Clamp(diag / 300.0 * 100.0, 0, 100.0);
                int val = (int)(255.0 * frac / 100.0);
                int g = 255 - val;
                int b = 255 - val;
                ApplyColor(o, Color.FromArgb(val, g, b));
            } 
        }

        /// <summary>
        /// Uses the same 0..100 diagonal fraction but maps it to saturation with a random hue. A
        /// diagonal of 150 gives saturation 0.5. At 300 or more saturation is 0, so FromHSL returns
        /// the grey (127,127,127) at lightness 0.5.
        /// </summary>
        private static void ColorByArea2(ObjRef[] objs)
        {
            foreach (var o in objs)
            {
                GeometryBase geo = o.Object()?.Geometry;
                if (geo == null)
                {
                    continue;
                }
                BoundingBox bbox = geo.GetBoundingBox(true);
                if (!bbox.IsValid)
                {
                    continue;
                }
                double diag = bbox.Min.DistanceTo(bbox.Max);
                double frac = Clamp(diag / 300.0 * 100.0, 0, 100.0);
                double s = (100.0 - frac) / 100.0;
                // Next(361) gives 0..360, and FromHSL wraps 360 back to 0.
                var col = FromHSL(_random.Next(361), s);
                ApplyColor(o, col);
            }
        }

        /// <summary>
        /// Standard HSL to RGB conversion with lightness 0.5 by default. For example, h=0, s=1,
        /// l=0.5 gives q=1 and p=0. The red channel samples t=1/3 and gets q, green samples t=0 and
        /// gets p, and blue wraps -1/3 to 2/3 and gets p, which yields (255,0,0).
        /// </summary>
        private static Color FromHSL(double h, double s, double l = 0.5)
        {
            h %= 360.0;
            s = Clamp(s, 0.0, 1.0);
            l = Clamp(l, 0.0, 1.0);

            // Zero saturation has no hue, so every channel equals the lightness scaled to 0..255.
            if (s == 0.0)
            {
                int val = (int)(l * 255.0);
                return Color.FromArgb(val, val, val);
            }

            double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
            double p = 2 * l - q;
            double r = HueToRGB(p, q, h / 360.0 + (1.0 / 3.0));
            double g = HueToRGB(p, q, h / 360.0);
            double b = HueToRGB(p, q, h / 360.0 - (1.0 / 3.0));
            return Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
        }

        /// <summary>
        /// Brings t back into 0..1 with one shift, then returns a rising ramp below 1/6, the
        /// plateau q up to 1/2, a falling ramp up to 2/3, and p after that.
        /// </summary>
        private static double HueToRGB(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6.0) return p + (q - p) * 6.0 * t;
            if (t < 1.0 / 2.0) return q;
            if (t < 2.0 / 3.0) return p + (q - p) * (2.0 / 3.0 - t) * 6.0;
            return p;
        }

        /// <summary>
        /// Returns min when value is below it and max when above. The two limits are not checked
        /// against each other.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
