/*
 * Swaps the whole attribute sets of two objects the user picks. The command asks for exactly two
 * objects and copies the attributes of each. It assigns each copy to the other object, then
 * commits both objects and redraws.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Display;

namespace chick
{
    public class tnSwapAttributes : Command
    {
        public tnSwapAttributes()
        {
            Instance = this;
        }

        public static tnSwapAttributes Instance { get; private set; }

        public override string EnglishName => "tnSwapAttributes";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt("Select 2 objects");
            go.GetMultiple(2, 2);
            if (go.CommandResult() != Result.Success)
                return Result.Cancel;

            Rhino.DocObjects.RhinoObject objA = go.Object(0).Object();
            Rhino.DocObjects.RhinoObject objB = go.Object(1).Object();

            // Both copies are taken before either assignment, so the second assignment doesn't
            // read attributes that the first one already overwrote.
            ObjectAttributes attrA = objA.Attributes.Duplicate();
            ObjectAttributes attrB = objB.Attributes.Duplicate();

            objA.Attributes = attrB;
            objB.Attributes = attrA;

            // The swapped attributes reach the document only once each object is committed.
            objA.CommitChanges();
            objB.CommitChanges();

            RhinoDoc.ActiveDoc.Views.Redraw();
            return Result.Success;
        }
    }
}
