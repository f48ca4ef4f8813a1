/*
 * Forwards a preview request to the shared CanvasCL instance.
 */
using Assets.Scripts.CL;
using UnityEngine;

public class EditModeManagementTab : MonoBehaviour
{
    public void GoToPreview()
    {
        CanvasCL.Instance.GoToPreview();
    }
}
