/*
 * Singleton that opens and closes the account panels according to whether the licence for the
 * cl_school product is available. Without that licence, Awake subscribes to the authorization
 * completion event, which closes both panels. The account button toggles: without a licence it
 * shows the not-authorized panel with a warning message; otherwise it closes any open panel, or
 * opens the authorized one when none is open.
 */
using Assets.Scripts.CL;
using UnityEngine;

namespace CL.UI.Account
{
    public class AccountController : MonoBehaviour
    {
        [SerializeField]
        private GameObject notAuthorizedPanel;

        [SerializeField]
        private GameObject authorizedPanel;

        public const string NEED_AUTHORISATION = "interface_label_1194";

        public static AccountController Instance { get; private set; }

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
            if (!Authorization.AuthorizationController.Instance.LicenseAvailable(
                StatisticsProduct.cl_school.ToStringEnum()))
            {
                Authorization.AuthorizationController.Instance.AuthorizeCompleted += OnUsernameChecked;
            }
        }

        private void OnUsernameChecked()
        {
            CloseAllPanels();
        }

        public void CloseAccountPanel()
        {
            CloseAllPanels();
        }

        public void TrySwitchAccountPanel()
        {
            // The licence is rechecked on each call, so the toggle follows an authorization that
            // completes after Awake.
            if (!Authorization.AuthorizationController.Instance.LicenseAvailable(
                StatisticsProduct.cl_school.ToStringEnum()))
            {
                SwitchNotAuthorizedPanel(true);
                LoadingProgress.instance.RedProgramMessageShow(NEED_AUTHORISATION, null, 3);
            }
            else if (authorizedPanel.gameObject.activeSelf || notAuthorizedPanel.gameObject.activeSelf)
            {
                CloseAllPanels();
            }
            else
            {
                SwitchAuthorizedPanel(true);
            }
        }

        /// <summary>
        /// Showing one panel hides the other, in this helper and in SwitchAuthorizedPanel, so at
        /// most one panel is visible after either of them turns a panel on.
        /// </summary>
        private void SwitchNotAuthorizedPanel(bool state)
        {
            if (state)
            {
                authorizedPanel.gameObject.SetActive(false);
            }

            notAuthorizedPanel.gameObject.SetActive(state);
        }

        private void SwitchAuthorizedPanel(bool state)
        {
            if (state)
            {
                notAuthorizedPanel.gameObject.SetActive(false);
            }

            authorizedPanel.gameObject.SetActive(state);
        }

        private void CloseAllPanels()
        {
            authorizedPanel.gameObject.SetActive(false);
            notAuthorizedPanel.gameObject.SetActive(false);
        }
    }
}
