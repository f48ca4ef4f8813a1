using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    /// <summary>
    /// PopupWindow with a logic that allows to pin a window (to make it open forever and to close the window by unPinning) 
    /// <para>
    /// Окно, у которого реализовано закрытие по рамке, а закрывает и пин, и поэтому можно пинить и не закрывать окно
    /// </para>
    /// </summary>
    //Навык 2 уровня
    public class PopupWindowWithGUIPinning : HoverPopupWindow
    {
        [UnityEngine.SerializeField] Assets.Scripts.CL.ButtonWithExtendedGUIUpdate pinButton;
        private void Awake()
        {
            // Clears earlier listeners so the pin toggles once per click.
            pinButton.RemoveAllAndAddNewListener(UpdateStateOfPin);
        }
        void UpdateStateOfPin()
        {
            SetStateToPinned(!isPinned);
        }
        /// <summary>
        /// Only stops a pending close; unlike the base it does not open the window on entry.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            StopCoroutineOfTurningOffWindow();
        }
        /// <summary>
        /// Устанавливает состояние закрепления окна и обновляет кнопку пина
        /// </summary>
        /// <param name="state"></param>
        protected override void SetStateToPinned(bool state)
        {
            base.SetStateToPinned(state);
            // Keeps the button look in step with the pinned state.
            pinButton.SetStateToButton(state);
        }
    }
}
