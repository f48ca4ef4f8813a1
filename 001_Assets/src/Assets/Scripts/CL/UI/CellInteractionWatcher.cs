/*
 * Turns pointer input on one table cell into selection calls that its owner supplies through
 * InitActions. A single click chooses the cell. A click may also focus the cell's input field,
 * depending on formula state, click count, pupil mode and canvas mode. In edit mode, holding a
 * press restarts the selection from this cell after a short delay; dragging onto other cells
 * extends it, and release ends it. Scrolling of the canvas is off while the pointer is down.
 * InitActions must run before pointer events arrive, because the two formula-mode checks start
 * unset.
 */
using CL.Blocks.CustomTable;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL.UI
{
    public class CellInteractionWatcher : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler, IPointerEnterHandler
    {
        /// <summary>
        /// These no-op or false-returning defaults keep the calls below harmless until InitActions
        /// replaces them.
        /// </summary>
        private Action onCurrentCellSelected = () => { };
        private Func<bool> checkIsSomeCellAlreadySelected = () => { return false; };
        private Action unselectAllCells = () => { };
        private Action onCurrentCellChosen = () => { };
        private Action onTextFieldChosen = () => { };
        private Action onEndSelecting = () => { };
        private Func<bool> isCellInPupilMode = () => { return false; };
        private InputFieldHolder inputFieldHolder;
        /// <summary>
        /// Seconds a press must be held in edit mode before the selection restarts from this cell.
        /// </summary>
        private const float COOLDOWN = 0.1f;
        private Coroutine cooldownCoroutine;
        private Func<bool> isCellInFormulaMode;
        private Func<bool> isCellInGatheringForFormulaMode;
        private const int ONE_CLICK = 1;
        private const int DOUBLE_CLICK = 2;

        public void InitActions(Action onSelected, Func<bool> checkIsSomeCellAlreadySelected, Action onEndSelecting,
            Action unselectAllCells, Action onCurrentCellChosen, Action onTextFieldChosen, Func<bool> isCellInPupilMode,
            Func<bool> isCellInFormulaMode, Func<bool> isCellInGatheringForFormulaMode, InputFieldHolder inputFieldHolder)
        {
            onCurrentCellSelected = onSelected;
            this.checkIsSomeCellAlreadySelected = checkIsSomeCellAlreadySelected;
            this.onEndSelecting = onEndSelecting;
            this.unselectAllCells = unselectAllCells;
            this.onCurrentCellChosen = onCurrentCellChosen;
            this.onTextFieldChosen = onTextFieldChosen;
            this.isCellInPupilMode = isCellInPupilMode;
            this.isCellInFormulaMode = isCellInFormulaMode;
            this.isCellInGatheringForFormulaMode = isCellInGatheringForFormulaMode;
            this.inputFieldHolder = inputFieldHolder;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Both checks run on every click. On a double click the first click has already chosen
            // the cell, so TryChooseCell acts only when clickCount is 1.
            TryChooseCell(eventData);
            TryChooseTextField(eventData);
        }

        private void TryChooseCell(PointerEventData eventData)
        {
            if (eventData.clickCount == ONE_CLICK)
            {
                onCurrentCellChosen();
            }
        }

        private void TryChooseTextField(PointerEventData eventData)
        {
            // All three checks must pass. A non-pupil cell in edit mode with no formula work
            // focuses on a double click, while a pupil cell outside edit mode focuses on a single
            // click.
            if(CheckFormulaModeCondition() && CheckTextFieldChoosingCondition(eventData.clickCount) && CheckPupilAndCanvasModeAccordance())
            {
                ChooseTextField();
            }
        }

        private bool CheckFormulaModeCondition()
        {
            if(isCellInGatheringForFormulaMode()) return false;

            if (isCellInFormulaMode()) return false;

            return true;
        }

        private bool CheckTextFieldChoosingCondition(int clickCount)
        {
            return clickCount == DOUBLE_CLICK || CanvasCL.Mode.Resolve(ModeCheck.NotEdit);
        }

        private bool CheckPupilAndCanvasModeAccordance()
        {
            // Pupil cells open their field only outside edit mode; other cells open it only in
            // edit mode.
            if(isCellInPupilMode()) return CanvasCL.Mode.Resolve(ModeCheck.NotEdit);
            else return CanvasCL.Mode.Resolve(ModeCheck.IsEdit);
        }

        private void ChooseTextField()
        {
            inputFieldHolder.Select();
            onTextFieldChosen();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Scrolling stays off while the pointer is down, so dragging across cells selects
            // instead of moving the canvas; OnPointerUp turns it back on.
            CanvasScrollRectController.Instance.TurnOffScrolling();
            if (CanStartSelectingForUnion())
                cooldownCoroutine = StartCoroutine(CooldownForStartHoldSelecting());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            CanvasScrollRectController.Instance.TurnOnScrolling();
            // The same condition as in OnPointerDown decides whether a coroutine was started.
            // Releasing within COOLDOWN stops the pending restart, so a quick tap keeps the
            // existing selection.
            if (CanStartSelectingForUnion())
                StopCoroutine(cooldownCoroutine);
            onEndSelecting();
        }

        private System.Collections.IEnumerator CooldownForStartHoldSelecting()
        {
            yield return new WaitForSeconds(COOLDOWN);
            // Clearing first makes the held press start a new selection that contains only this
            // cell.
            unselectAllCells();
            onCurrentCellSelected();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // This only extends a selection already begun by a held press; hovering without
            // dragging, or with nothing selected, does nothing.
            if (eventData.dragging && checkIsSomeCellAlreadySelected())
            {
                onCurrentCellSelected();
            }
        }

        /// <summary>
        /// The body is empty; the handler lets the event system treat a press on a cell as a drag,
        /// which OnPointerEnter reads through eventData.dragging.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Hold selection runs only in edit mode and not while cells are being gathered for a
        /// formula.
        /// </summary>
        private bool CanStartSelectingForUnion()
        {
            return CanvasCL.Mode.Resolve(ModeCheck.IsEdit) && !isCellInGatheringForFormulaMode();
        }
    }
}
