/*
 * Adds an exit button that closes the popup, replacing any runtime listeners on that button after
 * the base setup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.UIMechanics
{
    public class LinkerOfButtonAndPopupWithExit : DefaultLinkerOfButtonAndPopupWindow
    {
        [SerializeField] private Button exit;
        
        protected override void Awake()
        {
            base.Awake();
            exit.onClick.RemoveAllListeners();
            exit.onClick.AddListener(popupWindow.TurnOffWindow);
        }
    }
}
