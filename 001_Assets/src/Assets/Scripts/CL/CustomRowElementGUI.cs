/*
 * Table cell view bound to CustomRowElementData. It shows the cell value and placeholder hint, and
 * routes selection, choice and text-field clicks to the shared CellActions callbacks. A regular
 * cell writes typed text into the data value and notifies the chosen-cell listener. A formula cell
 * has a FormulaManager that computes its value from other cells and pushes results into the field.
 * SetData only marks loaded formula data as needing init; UpdateCellFormulaCellsUsings or
 * SetFormulaAndUpdateData completes it by building the participant dictionary and subscribing.
 * Edit mode and the pupil-editing flag decide whether the field is interactable.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.Events;
using CL.Blocks.CustomTable;
using TMPro;
using Scripts.CL.UI;

//элемент-ячейка, используется для CustomTable
namespace Assets.Scripts.CL
{
    public class CustomRowElementGUI : DataHolderGUI<CustomRowElementData>, Assets.Scripts.CL.UI.ITableCell
    {
        //текстфилды + дата
        [SerializeField] InputFieldHolder inputFieldHolder;

        //базовая мелочь для игрока
        [SerializeField] CellInteractionWatcher cellInteractionWatcher;
        [SerializeField] OnClickActionWatcher inputFieldOnClickActionWatcher;


        [SerializeField] GameObject chosenStateImage;
        [SerializeField] GameObject addedToFormulaStateImage;

        [SerializeField] GameObject formulaTooltipObj;
        [SerializeField] DelegateToolTipHolder formulaTooltip;

        [SerializeField] GameObject variableNameObj;
        [SerializeField] TextMeshProUGUI variableNameText;

        [SerializeField] RectTransform rectTransform;

        /// <summary>
        /// Set when bound data carries a non-empty formula but no manager has been built yet;
        /// cleared once a FormulaManager is attached.
        /// </summary>
        bool isNeedToInitTableFormula = false;

        #region Init
        /// <summary>
        /// Through ActivateRegularCellState the cell starts regular: typed text updates the data
        /// and notifies the chosen-cell callback.
        /// </summary>
        private void Awake()
        {
            InitInputFieldActions();
            InitActionsToCellInteraction();
            ActivateRegularCellState();
            inputFieldHolder.SetOnPlaceholderValueChangedCallback(UpdateHint);
        }

        private void InitActionsToCellInteraction()
        {

            // Hands this cell's callbacks and its input field to the watcher; the argument order
            // must match what InitActions expects.
            cellInteractionWatcher.InitActions(SelectNewCell, CheckIsSomeCellAlreadySelected, 
                                               OnEndSelecting, UnselectAllCellsForUnion, ChooseCell, ChooseCurrentTextField,
                                               IsPupilEditing, IsFormulaCell, IsCellInGatheringMode, inputFieldHolder);
        }

        private void InitInputFieldActions()
        {
            inputFieldOnClickActionWatcher.InitOnClickAction(ChosenCellClicked);
        }

        #endregion

        public void SubscribeOnValueChanged(UnityAction<string> action)
        {
            inputFieldHolder.SubscribeOnValueChanged(action);
        }

        public void UnsubscribeOnValueChanged(UnityAction<string> action)
        {
            inputFieldHolder.UnsubscribeOnValueChanged(action);
        }

        #region Formula
        /// <summary>
        /// Any existing manager is reset first, then a new one is built from the stored formula
        /// holder and the given participant cells. Highlights are reapplied only if this cell is
        /// currently chosen.
        /// </summary>
        public void UpdateCellFormulaCellsUsings(List<Assets.Scripts.CL.UI.ITableCell> cellsUsingInFormula)
        {
            if (IsFormulaCell())
            {
                data.RowElementInfo.FormulaManager.Reset();
            }

            FormulaManager formulaManager = new FormulaManager(data.RowElementInfo.FormulaHolder, cellsUsingInFormula);
            UpdateFormulaData(formulaManager);

            if (IsActivatedState())
            {
                TryHighlightCellsAttachedToFormulaCell();
            }
        }

        /// <summary>
        /// Returns a new list copy. It returns false with an empty list when the formula has no
        /// participant data.
        /// </summary>
        public (bool, List<CustomTableRowElementInputFieldData>) TryGetCellsUsingInFormulaDatas()
        {
            List<CustomTableRowElementInputFieldData> datasList = new List<CustomTableRowElementInputFieldData>();

            if (data.RowElementInfo.CellsDatasUsingInFormula.Count == 0)
            {
                return (false, datasList);
            }

            foreach (var item in data.RowElementInfo.CellsDatasUsingInFormula)
            {
                datasList.Add(item);
            }

            return (true, datasList);
        }

        public List<CellCoordinates> GetCellsUsingInFormulaCoordinates()
        {
            List<CellCoordinates> listFromDict = new List<CellCoordinates>();

            foreach (var item in data.RowElementInfo.CellsUsingInFormulaDict)
            {
                listFromDict.Add(item.Value);
            }

            return listFromDict;
        }

        /// <summary>
        /// Clears the current formula, or the plain text, before installing the new manager.
        /// </summary>
        public void SetFormulaAndUpdateData(FormulaManager formulaManager)
        {
            ResetTextField();
            UpdateFormulaData(formulaManager);
        }

        private void ResetTextField()
        {
            if (IsFormulaCell())
            {
                UnsetFormula();
            }
            else
            {
                ResetTextFieldValueAndData();
            }
        }

        private void TrySetFormulaTooltip()
        {
            (bool hasFormula, FormulaManager manager) = TryGetTableFormula();

            if (hasFormula)
                formulaTooltip.LinkToolTip(manager.GetFormulaForViewing);
        }

        /// <summary>
        /// Keys come from FormulaCreator by index, so the i-th participant maps to its coordinates.
        /// For example, three participants give keys for indices 0, 1 and 2. Add throws if two
        /// indices produced the same key.
        /// </summary>
        private void UpdateFormulaData(FormulaManager formulaManager)
        {
            //преобразуем список клеток-участников в словарь внутреннего использования
            Dictionary<string, CellCoordinates> cellsUsingInFormulaDict = new Dictionary<string, CellCoordinates>();

            for (int i = 0; i < formulaManager.CellsUsingInFormula.Count; i++)
            {
                string cellText = FormulaCreator.BuildCellTextForFormulaWithIndex(i);
                cellsUsingInFormulaDict.Add(cellText, formulaManager.CellsUsingInFormula[i].GetCoordinates());
            }

            data.RowElementInfo.SetFormula(formulaManager, cellsUsingInFormulaDict, formulaManager.CellsDatasUsingInFormula);
            RemoveInitNecessityAndSubscribeCellParticipants();
        }

        private void RemoveInitNecessityAndSubscribeCellParticipants()
        {
            RemoveNecessityToInitTableFormula();
            TrySubscribeFormulaCellParticipantsAndSetTooltip();
            SetFormulaState(true);
        }

        public void TrySubscribeFormulaCellParticipantsAndSetTooltip()
        {
            // Participant subscriptions and result updates happen only outside edit mode; the
            // tooltip is linked in every mode.
            if(CanvasCL.Mode.Resolve(ModeCheck.NotEdit))
            {
                TrySubscribeToCellsChangingEvent();
                TrySetOnFormulaResultUpdatedAction();
            }
            TrySetFormulaTooltip();
        }

        /// <summary>
        /// Unsubscribing and fading run before ResetFormulaData because both go through the manager
        /// still held in the data.
        /// </summary>
        public void UnsetFormula()
        {
            TryUnsubscribeFromAllUsingCells();
            TryFadeCellsAttachedToFormulaCell();
            ResetFormulaData();
            ResetTextFieldValueAndData();
            ActivateRegularCellState();
        }

        private void RemoveNecessityToInitTableFormula()
        {
            isNeedToInitTableFormula = false;
        }

        /// <summary>
        /// Unlike UnsetFormula, this does not unsubscribe from participants or fade highlights
        /// through the manager.
        /// </summary>
        public void RemoveFormulaAfterOneOfFormulaCellsDeleted()
        {
            RemoveNecessityToInitTableFormula();
            ResetFormulaData();
            ResetTextFieldValueAndData();
            ActivateRegularCellState();
        }

        private void AddNecessityToInitTableFormula()
        {
            isNeedToInitTableFormula = true;
        }

        public (bool, string) TryGetFormulaForViewing()
        {
            if (IsFormulaCell())
            {
                return (true, data.RowElementInfo.FormulaManager.GetFormulaForViewing());
            }

            return (false, string.Empty);
        }

        private (bool, FormulaManager) TryGetTableFormula()
        {
            if (IsFormulaCell())
            {
                return (true, data.RowElementInfo.FormulaManager);
            }

            return (false, null);
        }

        public bool IsFormulaCell()
        {
            // Formula status depends only on a manager being present. A cell loaded with formula
            // text but not yet initialised returns false here while IsNeedToInitFormulaToCell
            // returns true.
            return data.RowElementInfo.FormulaManager != null;
        }

        public bool IsNeedToInitFormulaToCell()
        {
            return isNeedToInitTableFormula;
        }

        public void TryHighlightCellsAttachedToFormulaCell()
        {
            if (IsFormulaCell())
            {
                data.RowElementInfo.FormulaManager.TryHighlightCellsAttachedToFormulaCell();
            }
        }

        public void TryFadeCellsAttachedToFormulaCell()
        {
            if (IsFormulaCell())
            {
                data.RowElementInfo.FormulaManager.TryFadeCellsAttachedToFormulaCell();
            }
        }
        #endregion
        private void TryUnsubscribeFromAllUsingCells()
        {
            if (IsFormulaCell())
            {
                data.RowElementInfo.FormulaManager.UnsubscribeFromAllUsingCells();
            }
        }

        private void TrySubscribeToCellsChangingEvent()
        {
            if (IsFormulaCell())
            {
                data.RowElementInfo.FormulaManager.SubscribeToCellsChangingEvent();
            }

        }

        private void TrySetOnFormulaResultUpdatedAction()
        {
            if(IsFormulaCell())
            {
                // Each result is converted with ToString, stored, and written with a notifying
                // SetText, so value-changed listeners fire.
                data.RowElementInfo.FormulaManager.SetOnFormulaResultUpdatedAction((result) =>
                {
                    UpdateTextDataAndTextField(result.ToString());
                });
            }
        }


        public void TurnOffGameObject()
        {
            this.gameObject.SetActive(false);
        }

        public string GetTextFromField()
        {
            return inputFieldHolder.GetText();
        }

        #region CellControlers
        public void TurnOnCellInteractionWatcher()
        {
            this.cellInteractionWatcher.gameObject.SetActive(true);
            DeactivateChosenState();
        }

        public void TurnOffCellInteractionWatcher()
        {
            this.cellInteractionWatcher.gameObject.SetActive(false);
        }

        /// <summary>
        /// Union selection is cleared first. In gathering mode this cell is toggled in the formula
        /// gatherer instead of being chosen.
        /// </summary>
        public void ChooseCell()
        {
            UnselectAllCellsForUnion();

            if(IsCellInGatheringMode())
            {
                AddOrRemoveCellFromGatherer();
            }
            else
            {
                ChooseCurrentCell();
            }
        }

        private void AddOrRemoveCellFromGatherer()
        {
            data.CellActions.AddOrRemoveCellFromGatherer(this);
        }

        public CellCoordinates GetCoordinates()
        {
            return data.RowElementInfo.CellCoordinates;
        }

        public InputFieldHolder GetInputField()
        {
            return inputFieldHolder;
        }

        public RectTransform GetRectTransform()
        {
            return rectTransform;
        }

        public bool IsPupilEditing()
        {
            return data.RowElementInfo.PupilEditing;
        }
        #endregion
        #region Data

        /// <summary>
        /// With null data, the text is cleared without notification and the model is hidden.
        /// Otherwise text and hint are filled, edit states applied, formula state decided and the
        /// model shown.
        /// </summary>
        public override void SetData(CustomRowElementData data)
        {
            base.SetData(data);

            if (data != null)
            {
                UpdateTextFieldAndPlaceholderByData();
                SetEditObjectStates();
                ManageFormulaState();
                ShowModel(true);
            }
            else
            {
                inputFieldHolder.SetTextWithoutNotify("");
                ShowModel(false);
            }
        }

        /// <summary>
        /// An empty holder leaves the cell regular. Otherwise the cell enters formula state and is
        /// flagged for later init, since no manager is built here.
        /// </summary>
        private void ManageFormulaState()
        {
            if (data.RowElementInfo.FormulaHolder.IsEmpty)
            {
                SetFormulaState(false);
                TryFadeCellsAttachedToFormulaCell();
            }
            else
            {
                SetFormulaState(true);
                AddNecessityToInitTableFormula();
            }
        }

        private void UpdateTextFieldAndPlaceholderByData()
        {
            UpdateTextFieldWithoutNotify();
            UpdatePlaceHolderText();
        }

        /// <summary>
        /// The value is stored as empty, then written without notification, so no value listeners
        /// fire.
        /// </summary>
        private void ResetTextFieldValueAndData()
        {
            UpdateTextData(string.Empty);
            UpdateTextFieldWithoutNotify();
        }

        /// <summary>
        /// Unlike the reset above, SetText notifies the field's value listeners.
        /// </summary>
        private void UpdateTextDataAndTextField(string data)
        {
            UpdateTextData(data);
            UpdateTextField();
        }

        private bool IsCellInGatheringMode()
        {
            return data.RowElementInfo.IsCellGatheringState;
        }

        private void UpdateTextFieldWithoutNotify()
        {
            inputFieldHolder.SetTextWithoutNotify(data.RowElementInfo.Value);
        }

        private void UpdateTextField()
        {
            inputFieldHolder.SetText(data.RowElementInfo.Value);
        }

        private void UpdatePlaceHolderText()
        {
            inputFieldHolder.SetPlaceholderText(data.RowElementInfo.Hint);
        }

        private void UpdateTextData(string value)
        {
            this.data.RowElementInfo.SetValue(value);
        }

        private void ResetFormulaData()
        {
            data.RowElementInfo.ResetFormula();
        }

        private void UpdateHint(string value)
        {
            this.data.RowElementInfo.SetHint(value);
        }
        #endregion

        #region Actions
        private void SelectNewCell()
        {
            data.CellActions.OnNewCellSelected(this);
        }

        private bool CheckIsSomeCellAlreadySelected()
        {
            return data.CellActions.CheckIsSomeCellSelectedAlready();
        }

        private void OnEndSelecting()
        {
            data.CellActions.OnEndSelecting();
        }

        private void UnselectAllCellsForUnion()
        {
            data.CellActions.UnselectAllCellsForUnion();
        }

        private void ChooseCurrentCell()
        {
            data.CellActions.OnNewCellChosen(this);
            ActivateChosenState();
        }

        /// <summary>
        /// Hides the watcher so the field can take input and reports the chosen text field. Then it
        /// fires the value-changed and click callbacks once so listeners see the current state.
        /// </summary>
        private void ChooseCurrentTextField()
        {
            TurnOffCellInteractionWatcher();
            data.CellActions.OnTextFieldChosen(this);
            ChosenCellValueChanged(null);
            ChosenCellClicked();
        }

        
        private void ChosenCellClicked()
        {
            data.CellActions.OnChosenCellClicked();
        }

        private void ChosenCellValueChanged(string value)
        {
            data.CellActions.OnChosenCellValueChanged();
        }

        private void ActivateChosenState()
        {
            chosenStateImage.SetActive(true);
        }

        private void DeactivateChosenState()
        {
            chosenStateImage.SetActive(false);
        }

        private bool IsActivatedState()
        {
            return chosenStateImage.activeSelf;
        }
        #endregion

        public void ActivateGatheredStateAndSetVariableName(string variableName)
        {
            variableNameObj.SetActive(true);
            variableNameText.SetText(variableName);
            addedToFormulaStateImage.SetActive(true);
        }

        public void DeactivateGatheredState()
        {
            addedToFormulaStateImage.SetActive(false);
            variableNameObj.SetActive(false);
        }

        #region modeControl
        //обычный режим (не формульный)
        private void ActivateRegularCellState()
        {
            // Keeps typed text flowing into the data value, then leaves formula state.
            SubscribeOnValueChanged(UpdateTextData);
            SetFormulaState(false);
        }

        /// <summary>
        /// True shows the tooltip and stops forwarding typed changes to the chosen-cell callback;
        /// false does the reverse.
        /// </summary>
        private void SetFormulaState(bool state)
        {
            if (state)
            {
                SetCellFormulaTooltipState(true);
                UnsubscribeOnValueChanged(ChosenCellValueChanged);
            }
            else
            {
                SetCellFormulaTooltipState(false);
                SubscribeOnValueChanged(ChosenCellValueChanged);
            }
        }

        private void SetCellFormulaTooltipState(bool state)
        {
            formulaTooltipObj.SetActive(state);
        }

        /// <summary>
        /// Toggles the pupil-editing flag in the data, reapplies interactable state, and returns
        /// the new flag.
        /// </summary>
        public bool SwitchTextMode()
        {
            bool newState = !data.RowElementInfo.PupilEditing;

            data.RowElementInfo.SetPupilEditingFlag(newState);
            SetEditObjectStates();

            return newState;
        }
        #endregion

        public void SetObjectStatesOnModeChange()
        {
            SetEditObjectStates();
        }

        private void SetEditObjectStates()
        {
            bool pupilEditing = data.RowElementInfo.PupilEditing;
            bool editState = IsActiveInEditMode(pupilEditing);

            inputFieldHolder.UpdateInteractableState(editState);

            // When the EditAnd mode check resolves true for the pupil-editing flag, the field text
            // is cleared with notification.
            if(CanvasCL.Mode.ResolveBool(ModeCheckBool.EditAnd, pupilEditing))
            {
                inputFieldHolder.SetText(string.Empty);
            }
        }

        /// <summary>
        /// Without pupil editing, the field is interactable only in edit mode. With pupil editing,
        /// it is interactable only outside edit mode.
        /// </summary>
        private bool IsActiveInEditMode(bool pupilEditing)
        {
            bool isEditMode = CanvasCL.Mode.Resolve(ModeCheck.IsEdit);

            if(pupilEditing == false)
            {
                return isEditMode;
            }
            else
            {
                return !isEditMode;
            }
        }


    }
}
