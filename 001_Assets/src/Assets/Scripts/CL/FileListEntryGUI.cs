/*
 * Displays one library row by turning on the child view whose type matches the entry and turning
 * off the others. Click, delete and tag actions are sent through that view, the library singleton
 * and the markup store.
 */
using Assets.Scripts.CL.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using UniRx.Async;

namespace Assets.Scripts.CL
{
    public class FileListEntryGUI : UnitOfGroupGUI<FileListEntryData>
    {
        [SerializeField]
        private List<FileListEntryTypedGUI> typedGuis;
        
        private const string EVENT_LOCATION = "FileListEntryGUI";

        private FileListEntryTypedGUI currentGUI;

        public override void OnClick()
        {
            // The event is logged before the typed view handles the choice; this needs UpdateGUI
            // to have set currentGUI first.
            SendEvent(UserEventType.EventType.ChooseFile, $"Choose file of type {currentGUI.CorrespondingType} from library");
            currentGUI.OnFileChosen();
        }

        /// <summary>
        /// Every typed view whose type matches is initialized and shown, and currentGUI ends on the
        /// last match. When none match, all are hidden and currentGUI keeps its previous value.
        /// </summary>
        protected override void UpdateGUI()
        {
            foreach (var gui in typedGuis)
            {
                if (gui.CorrespondingType == data.type)
                {
                    gui.Init(data);
                    gui.gameObject.SetActive(true);
                    currentGUI = gui;
                }    
                else
                {
                    gui.gameObject.SetActive(false);
                }
            }
        }

        public FileListEntryTypedGUI GetCurrentGUI()
        {
            return currentGUI;
        }

        public void OpenDeleteFileWindow()
        {
            FileLibrary.Instance.OpenDeleteFileWindow(data.fileID, data.type);
        }

        public void SetTagToCurrentGUI()
        {
            // Writes the tag typed in the row to the markup store; the library reads tags from
            // that store the next time it gathers files.
            CustomMarkup.Instance.SetTag(currentGUI.GetFileName(), currentGUI.GetFileTag());
        }

        protected override float GetSidePaddingsSum()
        {
            return 0;
        }

        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
    }
}
