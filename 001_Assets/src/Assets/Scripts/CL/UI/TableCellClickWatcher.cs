/*
 * Turns pointer events on one table cell into calls on delegates supplied by InitActions, and
 * marks the cell as selected through a state object. In edit mode, a Ctrl+click or a press held
 * for COOLDOWN seconds starts or extends a selection, and entering the cell during a drag while a
 * selection is active adds it. Any other click clears the selection and focuses the cell's input
 * field. Scrolling is turned off between pointer down and pointer up.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Assets.Scripts.CL.UI
{
    public class TableCellClickWatcher : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler, ISelectableCell, IPointerEnterHandler
    {
        [SerializeField] private GameObject selectedState;
        [SerializeField] private RectTransform rectOfCell;

        private TMP_InputField inputField;

        /// <summary>
        /// The delegates start as no-ops, so events that arrive before InitActions do nothing.
        /// </summary>
        private Action<ISelectableCell> onNewCellSelected = new(a => { return; });
        private Action unSelectAllCells = new(() => { return; });
        private Action onChosenCellClicked = new(() => { return; });
        private Action onChosenCellValueChanged = new(() => { return; });
        private Action<string> onCurrentCellChosen = new(a => { return; });
        private Func<bool> isSelectionActive;

        private int indexRow;
        private int indexColumn;

        private const float COOLDOWN = 0.2f;
        Coroutine cooldownCoroutine;

        public void InitData(int indexRowValue, int indexColumnValue)
        {
            indexColumn = indexColumnValue;
            indexRow = indexRowValue;
        }

        public void InitActions(Action<ISelectableCell> onSelected, Func<bool> isSelectionActive, System.Action unSelectAllCells, Action<string> onCurrentCellChosen, System.Action onChosenCellClicked, System.Action onChosenCellValueChanged, TMP_InputField inputField)
        {
            onNewCellSelected = onSelected;
            this.isSelectionActive = isSelectionActive;
            this.unSelectAllCells = unSelectAllCells;
            this.onCurrentCellChosen = onCurrentCellChosen;
            this.onChosenCellClicked = onChosenCellClicked;
            this.onChosenCellValueChanged = onChosenCellValueChanged;
            this.inputField = inputField;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the left Ctrl key is checked; in edit mode it adds this cell to the selection
            // without clearing the selection first.
            if (Input.GetKey(KeyCode.LeftControl) && CanvasCL.Mode.Resolve(ModeCheck.IsEdit))
            {
                onNewCellSelected.Invoke(this);
                return;
            }
            unSelectAllCells.Invoke();
            onCurrentCellChosen.Invoke(string.Empty);
            inputField.Select();
            onChosenCellValueChanged.Invoke();
            onChosenCellClicked.Invoke();
        }



        public void Select()
        {
            selectedState.SetActive(true);
        }

        public void Deselect()
        {
            selectedState.SetActive(false);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            CanvasScrollRectController.Instance.TurnOffScrolling();
            if (CanvasCL.Mode.Resolve(ModeCheck.IsEdit))
                cooldownCoroutine = StartCoroutine(CooldownForStartHoldSelecting());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Releasing before COOLDOWN stops the pending coroutine, so a short press never starts
            // a hold selection.
            if (CanvasCL.Mode.Resolve(ModeCheck.IsEdit))
                StopCoroutine(cooldownCoroutine);
            CanvasScrollRectController.Instance.TurnOnScrolling();
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // A drag extends the selection only when one is already active, so dragging over cells
            // without a prior hold or Ctrl+click selects nothing.
            if (eventData.dragging && isSelectionActive.Invoke())
                onNewCellSelected.Invoke(this);
        }

        private IEnumerator CooldownForStartHoldSelecting()
        {
            // After the delay, the old selection is dropped and this cell becomes its first entry,
            // the anchor that later cells are measured against.
            yield return new WaitForSeconds(COOLDOWN);
            unSelectAllCells.Invoke();
            onNewCellSelected.Invoke(this);
        }

        public int GetRowIndex()
        {
            return indexRow;
        }

        public int GetColumnIndex()
        {
            return indexColumn;
        }

    }
}
