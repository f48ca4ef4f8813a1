/*
 * If the NotEditAnd canvas check passes for a block that is not pupil-editing, the click goes
 * straight to the text field. In that case this handler moves to first sibling, which puts it
 * behind the others in UI draw order. Otherwise normal block activation runs.
 */
using CL;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL.UI
{
    public class TextBlockActivationHandler : ActivationHandler
    {
        [SerializeField] private TextInputFieldClicker textInputFieldClicker;

        private void HideSelf()
        {
            this.transform.SetAsFirstSibling();
        }

        public override void ActivateBlock(PointerEventData eventData, bool reinvokeClick)
        {
            if (CanvasCL.Mode.ResolveBool(ModeCheckBool.NotEditAnd, !widgetComponents.GetBlock().GetPupilEditing()))
            {
                HideSelf();
                textInputFieldClicker.OnPointerClick(eventData);
            }
            else
            {
                base.ActivateBlock(eventData, reinvokeClick);
            }
        }
    }
}
