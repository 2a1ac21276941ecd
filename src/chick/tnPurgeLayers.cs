/*
 * Deletes every layer except the current one and those the user ticks in a check list, together
 * with all objects on them. The first pass unlocks each layer not kept and deletes its objects.
 * The second pass deletes those emptied layers, skipping the current layer. Layers are matched by
 * full path.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.UI;
using System;
using System.Collections.Generic;

namespace chick
{
  public class tnPurgeLayers : Command
  {
    public tnPurgeLayers()
    {
      Instance = this;
    }

    public static tnPurgeLayers Instance { get; private set; }

    public override string EnglishName => "tnPurgeLayers";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Layer currentLayer = doc.Layers.CurrentLayer;
      List<Layer> otherLayers = new List<Layer>();
      foreach (Layer layer in doc.Layers)
      {
        if (layer == currentLayer)
          continue;
        otherLayers.Add(layer);
      }

      List<string> layerList = new List<string>();
      List<bool> layerChecked = new List<bool>();
      foreach (Layer layer in otherLayers)
      {
        layerList.Add(layer.FullPath);
        layerChecked.Add(false);
      }
      // The returned flags line up with layerList by index, and a null result is treated as
      // cancel.
      bool[] selectedLayers = Dialogs.ShowCheckListBox("Chọn tuỳ chọn", "Mời bạn chọn các mục cần bật:", layerList, layerChecked);
      if (selectedLayers == null)
        return Result.Cancel;

      List<string> layersToKeep = new List<string>();
      for (int i = 0; i < layerList.Count; i++)
        if (selectedLayers[i]) layersToKeep.Add(layerList[i]);
      // The current layer is always kept and never appears in the dialog.
      layersToKeep.Add(currentLayer.FullPath);
      foreach (Layer layer in doc.Layers)
      {
        if (!layersToKeep.Contains(layer.FullPath))
        {
          // The layer is unlocked before its objects are deleted.
          if (layer.IsLocked)
          {
            layer.IsLocked = false;
          }
          RhinoObject[] objs = doc.Objects.FindByLayer(layer);
          if (objs == null || objs.Length == 0) continue;
          // ignoreModes is passed as true, so locked or hidden objects are deleted too, quietly.
          foreach (var obj in objs)
            doc.Objects.Delete(obj, true, true);
        }
      }
      doc.Views.Redraw();

      foreach (Layer layer in doc.Layers)
      {
        if (!layersToKeep.Contains(layer.FullPath))
        {
          if (doc.Layers.CurrentLayerIndex == layer.Index)
          {
            continue;
            // need extra time to change the current layer to normal and it is not easy to say that it is "normal"
          }
          // Objects were removed in the first pass, so this pass deletes layers that should now be
          // empty; true asks for a quiet delete.
          doc.Layers.Delete(layer.Index, true);
        }
      }

      doc.Views.Redraw();
      RhinoApp.WriteLine("Cleanup complete.");
      return Result.Success;
    }
  }
}
