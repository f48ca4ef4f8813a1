/*
 * Enables or disables the tab's two buttons according to the current mode intention each time the
 * component is enabled, and passes return requests on to the canvas singleton.
 */
using System;
using Assets.Scripts.CL;
using UnityEngine;
using Component = UnityEngine.Component;
using UI = UnityEngine.UI;

public class PlayModeManagementTab : MonoBehaviour
{
    [SerializeField] private UI.Button createReportButton;
    [SerializeField] private UI.Button returnToEditModeButton;

    /// <summary>
    /// Runs on every enable, so the button states match the intention at that moment; any intention
    /// not listed throws, so each new play intention needs a case here.
    /// </summary>
    void OnEnable()
    {
        switch (CanvasCL.Mode.GetIntention())
        {
            case ModeIntention.Play_PlayAuthored:
                createReportButton.interactable = true;
                returnToEditModeButton.interactable = true;
                break;
            
            case ModeIntention.Play_PlayNonAuthored:
                createReportButton.interactable = true;
                returnToEditModeButton.interactable = false;
                break;
            
            // Previews allow returning to edit mode but not creating a report.
            case ModeIntention.Play_PreviewAsAuthor:
            case ModeIntention.Play_PreviewAsEditor:
            case ModeIntention.Play_PreviewDraftAsModerator:
            case ModeIntention.Play_PreviewContentAsModerator:
                createReportButton.interactable = false;
                returnToEditModeButton.interactable = true;
                break;

            default:
                throw new Exception("Incorrect Intention in Play Mode");
        }
    }

    /// <summary>
    /// Does not check the intention itself before reloading the study in edit mode.
    /// </summary>
    public void ReturnToEditMode()
    {
        CanvasCL.Instance.LoadCurrentStudyFromPlayToEditMode();
    }
}
