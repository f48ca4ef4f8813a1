/*
 * Connects a table block to its on-screen controls. It hands the block callbacks for cell
 * selection and the text editor, and binds each toolbar button to the block operation it triggers.
 * Selection events from the block go to the chosen-cell buttons updater, which switches the
 * toolbar between no-cell, cell and text-field states.
 */
using CL.Blocks.CustomTable;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class CustomTableBlockView : BaseWidgetWithShowModeEditingView<CustomTableBlock>
    {
        [SerializeField] private TextEditor textEditor;
        [SerializeField] private UI.ChosenCellButtonsUpdater chosenCellButtonsUpdater;

        [SerializeField]  private Button addRowButton;
        [SerializeField]  private Button deleteRowButton;
        [SerializeField]  private Button addColumnButton;
        [SerializeField]  private Button deleteColumnButton;
        [SerializeField] private Button unionCellsButton;
        [SerializeField] private Button divideUnionedCellButton;
        [SerializeField] private Button cellModeSwitcherButton;
        [SerializeField] private Button addFormulaToCellButton;
        [SerializeField] private Button fromTableToGraphButton;
       
        public override void Init(CustomTableBlock entity)
        {
            // The base initialisation runs before any actions or listeners are attached to the
            // entity.
            base.Init(entity);

            // The two updater methods are passed as delegates for switching into selecting mode
            // and back to the default state. The block decides when to invoke them.
            entity.InitActions(OnNewCellChosen,OnTextFieldChosen, OnCellUnchosen,
                chosenCellButtonsUpdater.SwitchSettingsToSelectingState,
                chosenCellButtonsUpdater.SwitchSettingsToDefaultState,
                textEditor);
            
            InitButtonsByEntity(entity);
        }

        private void InitButtonsByEntity(CustomTableBlock entity)
        {
            // Each button calls the entity operation that works on the current row, column or cell
            // selection.
            addRowButton.onClick.AddListener(entity.InsertRowByCurrentIndex);
            deleteRowButton.onClick.AddListener(entity.DeleteRowByCurrentIndex);
            
            addColumnButton.onClick.AddListener(entity.InsertColumnByCurrentIndex);
            deleteColumnButton.onClick.AddListener(entity.DeleteColumnByCurrentIndex);
            
            unionCellsButton.onClick.AddListener(entity.UnionSelectedCells);
            divideUnionedCellButton.onClick.AddListener(entity.DivideCurrentCell);

            cellModeSwitcherButton.onClick.AddListener(entity.SwitchModeOfCurrentCell);
            addFormulaToCellButton.onClick.AddListener(entity.OpenFormulaManager);
            fromTableToGraphButton.onClick.AddListener(entity.OpenFromTableToGraphManager);
        }

        private void OnNewCellChosen()
        {
            chosenCellButtonsUpdater.ChooseNewCell();
        }

        private void OnCellUnchosen()
        {
            chosenCellButtonsUpdater.SwitchSettingsToNoCellChosenState();
        }

        /// <summary>
        /// The flag tells the updater whether the chosen field is open for pupil editing.
        /// </summary>
        private void OnTextFieldChosen(bool isPupilEditing)
        {
            chosenCellButtonsUpdater.ChooseNewCellTextField(isPupilEditing);
        }
    }
}
