/*
 * Tab element view that writes its data's label into labelText after the base update runs.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public abstract class TabElementGUI<T> : ClickableViewElementGUI<T> where T : TabData
    {
        protected override void UpdateGUI()
        {
            base.UpdateGUI();
            labelText.text = data.Label;
        }
    }
}
