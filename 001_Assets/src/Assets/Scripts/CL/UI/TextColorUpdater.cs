/*
 * Recolors a button's label text between a pressed and a default color, both set in the editor,
 * according to the button's active state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.CL.UI
{
    public class TextColorUpdater : ButtonUpdater
    {
        [SerializeField] protected TextMeshProUGUI labelText;
        
        [SerializeField] private Color32 defaultColor;
        [SerializeField] private Color32 pressedColor;
        
        public override void UpdateButtonState(bool isActive)
        {
            Color32 curColor = isActive ? pressedColor : defaultColor;
            labelText.color = curColor;
        }
    }
}
