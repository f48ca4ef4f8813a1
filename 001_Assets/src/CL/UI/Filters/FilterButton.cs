/*
 * Base for filter buttons that hold an optional chosen D data. Awake starts from the subclass's
 * empty data and wires the reset button. Choosing data shows the reset button and its label, and
 * resetting restores the empty data and the default name. Owners pass in callbacks through
 * InitEvents. Pointer clicks call the click callback with the button's filter type. The reset
 * button calls the reset callback with the button itself.
 */
using System;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CL.UI.Filters
{
    public abstract class FilterButton<T, D> : ButtonWithType<T>, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler  where T : Enum where D : TabGroupData
    {
        [SerializeField] protected RectTransform ownRectTransform;
        [SerializeField] protected TextMeshProUGUI text;
        [SerializeField] protected Button resetButton;
        [FormerlySerializedAs("filterVariantsWindowParent")] [SerializeField] private Transform popupWindowPlaceForSpawn;

        /// <summary>
        /// Exist tells whether Data is a real choice. Both parts come from GetEmptyData after a
        /// reset.
        /// </summary>
        private (bool Exist, D Data) chosenData;
        /// <summary>
        /// The callbacks default to no-op lambdas, so events fire without null checks before
        /// InitEvents is called. InitEvents replaces them rather than adding to them.
        /// </summary>
        private System.Action<FilterButton<T,D>> onFilterReset = a => { };
        private System.Action<T> onButtonEnter = a => { };
        private System.Action onButtonExit = () => { };
        private System.Action<T> onButtonClick = a => { };

        protected abstract string GetDefaultName();
        protected abstract (bool, D) GetEmptyData();

        public bool Exist => chosenData.Exist;
        public string Id => chosenData.Data.Id;

        protected override void Awake()
        {
            base.Awake();
            chosenData = GetEmptyData();

            // Listeners added at runtime are cleared first, so a repeated Awake cannot stack
            // several reset handlers.
            resetButton.onClick.RemoveAllListeners();
            resetButton.onClick.AddListener(() =>
            {
                Debug.Log("OnFilterReset");
                // The reset callback only passes this button to its owner. The owner is expected
                // to call ResetChosenData.
                onFilterReset(this);
            });
        }

        public RectTransform GetRectTransform()
        {
            return ownRectTransform;
        }

        public Transform GetPopupWindowPlaceForSpawn()
        {
            return popupWindowPlaceForSpawn;
        }

        public void InitEvents(Action<FilterButton<T, D>> onFilterReset, Action<T> onButtonEnter, Action onButtonExit, Action<T> onButtonClick)
        {
            this.onFilterReset = onFilterReset;
            this.onButtonEnter = onButtonEnter;
            this.onButtonExit = onButtonExit;
            this.onButtonClick = onButtonClick;
        }

        public void ChooseDataAndSetNewName(D data)
        {
            SetChosenData(data);
            SetNewName(data.Label);
        }

        private void SetChosenData(D data)
        {
            // The reset button becomes visible only once a choice exists, and ResetChosenData
            // hides it again.
            chosenData = (true, data);
            resetButton.gameObject.SetActive(true);
        }

        protected bool TryGetChosenData(out D data)
        {
            data = chosenData.Data;
            return chosenData.Exist;
        }

        public void ResetChosenData()
        {
            // The reverse of ChooseDataAndSetNewName: it restores the empty data, hides the reset
            // button and shows the localized default name.
            chosenData = GetEmptyData();
            resetButton.gameObject.SetActive(false);
            SetNewName(GetDefaultName());
        }

        private void SetNewName(string newName)
        {
            text.SetText(newName);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Debug.Log("OnPointerClick");
            // The click reports this button's filter type, not its chosen data.
            onButtonClick(GetTypeOfHolder());
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }
    }
}
