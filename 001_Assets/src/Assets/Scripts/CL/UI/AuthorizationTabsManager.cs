/*
 * Runs the tabs of the licence authorization window. The three serialized click holders go into
 * the base TabsManager's holder list. A requested tab type is mapped to its holder, and that
 * holder goes to SetTabStateAndTurnOffOthers. On Awake the base setup runs first, then the online
 * activation tab is opened as the starting tab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


namespace Assets.Scripts.CL.UI
{
    public class AuthorizationTabsManager : TabsManager<AuthorizationTabButtonsClickHolder, AuthorizationTabButtonsType>
    {
        /// <summary>
        /// FormerlySerializedAs lets Unity load inspector values saved under the singular names
        /// into these fields, so scenes and prefabs keep their references.
        /// </summary>
        [FormerlySerializedAs("activationOnlineTabButton")][SerializeField] private AuthorizationTabButtonsClickHolder activationOnlineTabButtons;
        [FormerlySerializedAs("activationOfflineTabButton")][SerializeField] private AuthorizationTabButtonsClickHolder activationOfflineTabButtons;
        [FormerlySerializedAs("registrationTabButton")][SerializeField] private AuthorizationTabButtonsClickHolder registrationTabButtons;

        protected override void Awake()
        {
            // The base Awake runs before any tab is switched, so whatever the base class prepares
            // is ready when the first tab state is applied.
            base.Awake();
            ChangeStateOfTabContent(AuthorizationTabButtonsType.ActivateLicenceOnline);
        }

        protected override void ChangeStateOfTabContent(AuthorizationTabButtonsType filterButtonType)
        {
            // A type with no case here changes no tab.
            switch (filterButtonType)
            {
                case AuthorizationTabButtonsType.ActivateLicenceOnline:
                    SetTabStateAndTurnOffOthers(activationOnlineTabButtons);
                    break;

                case AuthorizationTabButtonsType.ActivateLicenceOffline:
                    SetTabStateAndTurnOffOthers(activationOfflineTabButtons);
                    break;

                case AuthorizationTabButtonsType.RegisterLicence:
                    SetTabStateAndTurnOffOthers(registrationTabButtons);
                    break;
            }
        }

        /// <summary>
        /// A field left unassigned in the inspector goes into the list as null.
        /// </summary>
        protected override void InitTabHoldersList()
        {
            tabsButtonHolders = new List<AuthorizationTabButtonsClickHolder>
            {
                activationOnlineTabButtons,
                activationOfflineTabButtons,
                registrationTabButtons
            };
        }
    }
}
