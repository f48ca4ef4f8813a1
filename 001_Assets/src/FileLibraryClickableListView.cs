/*
 * After the base list view is set up, collects the GUIs of the entries whose data is a video and
 * runs each one's additional async init in list order. Before each init it waits in 100 ms steps
 * while any video GUI is still extracting a first frame. The loop returns early, leaving the
 * remaining entries uninitialized, once the view window is deactivated.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using UniRx.Async;
using UnityEngine;

public class FileLibraryClickableListView : UnitsOfGroupClickableListView<FileListEntryData, FileListEntryGUI>
{
    [SerializeField] private GameObject viewWindow;
    
    private List<FileListEntryTypedGUI> forDownCastViewElements = new List<FileListEntryTypedGUI>();
    private List<FileListEntryVideoGUI> downCastViewElements = new List<FileListEntryVideoGUI>();

    /// <summary>
    /// Being async void, this returns to the caller at the first await, and the caller cannot wait
    /// for the per-entry inits.
    /// </summary>
    public override async void SetUpView()
    {
        base.SetUpView();
        
        downCastViewElements = FindAndDownCastToVideoTypedGui();
        
        for (int i = 0; i < downCastViewElements.Count; i++)
        {
            // Polls every video GUI, not only the current one, so an init starts only when no
            // frame extraction is running anywhere in the list.
            while (downCastViewElements.Any(gui => gui.ProcessExtractFirstFrame))
            {
                await UniTask.Delay(100);

                if (!viewWindow.activeSelf)
                    return;
            }
            
            downCastViewElements[i].AdditionalAsyncInit();
        }
    }

    /// <summary>
    /// forDownCastViewElements is a field and is cleared on each call, so it holds only the current
    /// video entries. The cast throws if a video entry's GUI is not a
    /// FileListEntryVideoGUI.
    /// </summary>
    private List<FileListEntryVideoGUI> FindAndDownCastToVideoTypedGui()
    {
        forDownCastViewElements.Clear();

        foreach (var viewElement in ViewElements)
        {
            if (viewElement.GetData() != null && viewElement.GetData().type == FileListEntryType.Video)
            {
                forDownCastViewElements.Add(viewElement.GetCurrentGUI());
            }
        }

        var result = new List<FileListEntryVideoGUI>();

        foreach (var entry in forDownCastViewElements)
        {
            result.Add((FileListEntryVideoGUI) entry);
        }

        return result;
    }
}
