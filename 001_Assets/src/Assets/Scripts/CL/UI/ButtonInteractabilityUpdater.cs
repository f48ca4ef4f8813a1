/*
 * Carries the base updater's on/off state into whether the serialized Button can be clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class ButtonInteractabilityUpdater : ButtonUpdater
    {
        [SerializeField] private Button sessionButton;

        public override void UpdateButtonState(bool isActive)
        {
            sessionButton.interactable = isActive;
        }
    }
}
