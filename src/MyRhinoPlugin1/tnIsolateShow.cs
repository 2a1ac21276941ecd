/*
 * Toggles object visibility. When nothing is hidden, it hides every normal object, or only the
 * unselected ones if something is selected. When anything is hidden, it shows all hidden objects
 * again, whatever is selected. Both enumerations leave out locked objects, so they are neither
 * hidden nor shown. Both lists are copied to arrays before any visibility change, so each loop
 * runs over a fixed set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.DocObjects;

namespace MyRhinoPlugin1
{
    public class tnIsolateShow : Command
    {
        public tnIsolateShow()
        {
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static tnIsolateShow Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "tnIsolateShow";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var hiddenSettings = new ObjectEnumeratorSettings
            {
                HiddenObjects = true,
                NormalObjects = false,
                LockedObjects = false
            };
            var normalSettings = new ObjectEnumeratorSettings
            {
                HiddenObjects = false,
                NormalObjects = true,
                LockedObjects = false
            };

            // The arrays fix the sets before the loops start hiding or showing objects, and their
            // lengths decide which branch runs.
            var hiddenList = doc.Objects.GetObjectList(hiddenSettings).ToArray();
            var normalList = doc.Objects.GetObjectList(normalSettings).ToArray();

            int hiddenCount = hiddenList.Length;
            int normalCount = normalList.Length;

            // GetSelectedObjects(bIncludeLights=false, bIncludeGrips=false)으로 선택 객체 목록 가져오기
            var selectedIds = new HashSet<Guid>(
                doc.Objects.GetSelectedObjects(false, false)
                           .Select(x => x.Id)
            );

            // With no selection, running the command twice in a row first hides all normal objects
            // and then shows them all again.
            if (selectedIds.Count == 0)
            {
                if (hiddenCount == 0)
                {
                    for (int i = 0, iCount = normalCount; i < iCount; i++)
                    {
                        doc.Objects.Hide(normalList[i], true);
                    }
                }
                else
                {
                    // Nothing is hidden by this branch, so the next run finds no hidden objects
                    // and goes back to hiding.
                    for (int i = 0, iCount = hiddenCount; i < iCount; i++)
                        doc.Objects.Show(hiddenList[i], true);
                }
            }
            else
            {
                // Isolates the selection: each normal object whose id is missing from the selected
                // set is hidden, and selected objects stay visible.
                if (hiddenCount == 0)
                {
                    for (int i = 0; i < normalCount; i++)
                    {
                        var rhObj = normalList[i];
                        if (!selectedIds.Contains(rhObj.Id))
                            doc.Objects.Hide(rhObj, true);
                    }
                }
                else
                {
                    // The selection does not matter here; the same show-all as the no-selection
                    // case runs, so an isolated state is undone before a new one can be made.
                    for (int i = 0, iCount = hiddenCount; i < iCount; i++)
                        doc.Objects.Show(hiddenList[i], true);
                }
            }

            // The loops only change object state, so the views are redrawn once at the end to show
            // the result.
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
