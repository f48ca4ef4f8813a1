/*
 * Base for the start and continue walkthrough buttons. InitializeButtons removes all previous
 * click listeners from both buttons and attaches the given actions, so repeated calls do not stack
 * handlers. UpdateButtons shows the continue button only when the subclass's CheckProgress returns
 * true for the study id, and it leaves the start button's visibility unchanged.
 */
using System;
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.ListView
{
    public abstract class WalkthroughButtonsUpdater : MonoBehaviour
    {
        [SerializeField]
        private Button startWalkthroughButton;

        [SerializeField]
        private Button continueWalkthroughButton;

        private Action startWalkthroughAction = () => { };
        private Action continueWalkthroughAction = () => { };

        protected abstract bool CheckProgress(long studyId);

        public void InitializeButtons(Action startWalkthroughAction, Action continueWalkthroughAction)
        {
            startWalkthroughButton.onClick.RemoveAllListeners();
            startWalkthroughButton.onClick.AddListener(() => startWalkthroughAction());
            continueWalkthroughButton.onClick.RemoveAllListeners();
            continueWalkthroughButton.onClick.AddListener(() => continueWalkthroughAction());
        }

        public void UpdateButtons(long studyId)
        {
            if (CheckProgress(studyId))
            {
                continueWalkthroughButton.gameObject.SetActive(true);
            }
            else
            {
                continueWalkthroughButton.gameObject.SetActive(false);
            }
        }

    }
}
