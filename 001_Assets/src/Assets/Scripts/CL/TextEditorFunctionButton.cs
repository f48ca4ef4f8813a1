/*
 * Editor toolbar button that hides itself in play or demo mode when showInPlayMode is off, and
 * forwards the highlight state to its button.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class TextEditorFunctionButton : MonoBehaviour
    {
        [SerializeField] private bool showInPlayMode = true;
        [SerializeField] private ButtonWithExtendedGUIUpdate button;

        private void Start()
        {
            // The check runs once in Start, so a later mode change neither hides nor restores the
            // button.
            if(!showInPlayMode && CanvasCL.Mode.Resolve(ModeCheck.PlayOrDemo))
                gameObject.SetActive(false);
        }

        public void SetButtonState(bool highlight)
        {
            button.SetStateToButton(highlight);
        }
    }
}
