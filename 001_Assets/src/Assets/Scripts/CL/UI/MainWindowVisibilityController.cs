/*
 * Switches the main window's objects to match the canvas mode. OnModeSet first turns every mode's
 * objects off, then enables the chosen mode's list and sets the study name field and content
 * holder for it. Last, it passes the mode to the top panel updater.
 */
namespace Assets.Scripts.CL.UI
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using global::CL.UI;
    using global::CL.UI.CanvasContent;
    using TMPro;

    public class MainWindowVisibilityController : MonoBehaviour
    {
        [SerializeField] 
        private List<GameObject> editModeObjects;

        [SerializeField] 
        private List<GameObject> playModeObjects;

        [SerializeField] 
        private List<GameObject> reportModeObjects;

        [SerializeField] 
        private List<GameObject> demoModeObjects;

        [SerializeField]
        private List<ButtonWithExtendedGUIUpdate> editModeButtonsWithGUIUpdates;

        [SerializeField]
        private TopPanelRectUpdater topPanelRectUpdater;
        
        [SerializeField]
        private TMP_InputField studyNameInputField;

        [SerializeField]private TemplatesTabController templatesTabController; 
        
        public void OnModeSet(CanvasModes mode)
        {
            // Turning everything off first means only the chosen mode's objects end up active; an
            // object listed in two modes stays on if either mode is chosen.
            TurnOffAllObjects();

            switch (mode)
            {
                case CanvasModes.Edit:
                {
                    editModeObjects.ForEach(go => go.SetActive(true));
                    // Edit is the only mode that marks its buttons active and lets the study name
                    // be edited.
                    editModeButtonsWithGUIUpdates.ForEach(button => button.SetStateToButton(true));
                    studyNameInputField.interactable = true;
                    CanvasContentController.Instance.SetStateOfContentHolderAndButtonOpener(false);
                    break;
                }
                case CanvasModes.Play:
                {
                    playModeObjects.ForEach(go => go.SetActive(true));
                    studyNameInputField.interactable = false;
                    // Play is the only mode that shows the content holder and its opener.
                    CanvasContentController.Instance.SetStateOfContentHolderAndButtonOpener(true);
                    break;
                }
                case CanvasModes.Report:
                {
                    reportModeObjects.ForEach(go => go.SetActive(true));
                    studyNameInputField.interactable = false;
                    CanvasContentController.Instance.SetStateOfContentHolderAndButtonOpener(false);
                    break;
                }
                case CanvasModes.Demo:
                {
                    demoModeObjects.ForEach(go => go.SetActive(true));
                    studyNameInputField.interactable = false;
                    CanvasContentController.Instance.SetStateOfContentHolderAndButtonOpener(false);
                    break;
                }
            }

            // Runs for every mode, including one with no case here, which leaves all lists off.
            topPanelRectUpdater.OnModeSet(mode);
        }

        private void TurnOffAllObjects()
        {
            reportModeObjects.ForEach(go => go.SetActive(false));
            playModeObjects.ForEach(go => go.SetActive(false));
            editModeObjects.ForEach(go => go.SetActive(false));
            // The edit buttons are reset as well, so leaving Edit returns them to the inactive
            // state.
            editModeButtonsWithGUIUpdates.ForEach(button => button.SetStateToButton(false));
            demoModeObjects.ForEach(go => go.SetActive(false));
        }
    }
}
