/*
 * Toggles locking. With a selection, it locks each selected object by its id. With nothing
 * selected, it unlocks every locked object in the document and prints the count on the command
 * line. The selection is read twice: first only to count it and pick the branch, then again to get
 * the objects to lock.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace MyRhinoPlugin1
{
    public class tnLock : Command
    {
        public tnLock()
        {
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static tnLock Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "tnLock";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Lights and grips are excluded, so a selection made only of those counts as no
            // selection and leads to unlocking.
            var selectedCount = doc.Objects.GetSelectedObjects(false, false).Count();

            if (selectedCount == 0)
            {
                // Only locked objects are wanted, so hidden and normal objects are switched off in
                // the enumerator.
                var lockedObjectSettings = new ObjectEnumeratorSettings
                {
                    HiddenObjects = false,
                    NormalObjects = false,
                    LockedObjects = true
                };
                // Copied to an array first, so the count printed next matches the number of Unlock
                // calls.
                var unlockingObjects = doc.Objects.GetObjectList(lockedObjectSettings).ToArray();
                RhinoApp.WriteLine("Unlocking " + unlockingObjects.Length.ToString() + " object(s)");
                for (int i = 0; i < unlockingObjects.Length; i++)
                    doc.Objects.Unlock(unlockingObjects[i], true);
            }
            else
            {
                // The selection is queried again rather than reused from the count above, because
                // that count kept no objects.
                var lockingObjects = doc.Objects.GetSelectedObjects(false, false).ToArray();
                for (int i = 0; i < lockingObjects.Length; i++)
                    doc.Objects.Lock(lockingObjects[i].Id, true);
            }
            return Result.Success;
        }

        private void LockObjects(RhinoObject[] rhObjs, RhinoDoc doc)
        {
            for (int i = 0; i < rhObjs.Length; i++)
                doc.Objects.Lock(rhObjs[i].Id, true);
        }

        private void UnlockAllObjects(RhinoDoc doc)
        {
            var lockedObjectSettings = new ObjectEnumeratorSettings
            {
                HiddenObjects = false,
                NormalObjects = false,
                LockedObjects = true
            };
            var rhObjs = doc.Objects.GetObjectList(lockedObjectSettings).ToArray();
            RhinoApp.WriteLine("Unlocking " + rhObjs.Length.ToString() + " object(s)");
            for (int i = 0; i < rhObjs.Length; i++)
                doc.Objects.Unlock(rhObjs[i], true);
        }
    }
}
