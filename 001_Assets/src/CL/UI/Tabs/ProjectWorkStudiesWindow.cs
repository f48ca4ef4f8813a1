/*
 * On every enable, shows exactly one of three study views according to the user's license role and
 * hides the other two.
 */
using UnityEngine;
using Authorization;

namespace CL.UI.Tabs
{
    public class ProjectWorkStudiesWindow : MonoBehaviour
    {
        [SerializeField] private GameObject onlyAuthoredStudiesView;
        [SerializeField] private GameObject authoredAndModeratorStudiesView;
        [SerializeField] private GameObject editorStudiesView;

        private void OnEnable()
        {
            // Moderator is checked first, so a user who is both moderator and editor gets the
            // moderator view. Anyone who is neither gets the authored-only view.
            if (OfflineLicenseController.IsUserModerator)
            {
                onlyAuthoredStudiesView.SetActive(false);
                editorStudiesView.SetActive(false);
                authoredAndModeratorStudiesView.SetActive(true);
            }
            else if (OfflineLicenseController.IsUserEditor)
            {
                onlyAuthoredStudiesView.SetActive(false);
                authoredAndModeratorStudiesView.SetActive(false);
                editorStudiesView.SetActive(true);
            }
            else
            {
                authoredAndModeratorStudiesView.SetActive(false);
                editorStudiesView.SetActive(false);
                onlyAuthoredStudiesView.SetActive(true);
            }
        }
    }
}
