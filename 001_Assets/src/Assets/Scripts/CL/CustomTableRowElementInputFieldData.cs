/*
 * Stores the content and formula state of a single custom table cell. Serialized fields carry the
 * text, hint, pupil-editing flag, fraction, formula strings and the coordinates of referenced
 * cells. The live FormulaManager, the referenced cell data objects and the gathering flag exist
 * only at run time. SetData restores the serialized part from JSON, and SetFormula or ResetFormula
 * later attach or drop the live formula.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using CL.Blocks.CustomTable;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class CustomTableRowElementInputFieldData : RowElementInputFieldData
    {
        [JsonProperty] public string Hint { get; protected set; }
        [JsonProperty] public bool PupilEditing { get; private set; } = true;
        [JsonProperty] public FormulaHolder FormulaHolder { get; protected set; } = new FormulaHolder();
        [JsonProperty] public CellCoordinates CellCoordinates { get; private set; }
        /// <summary>
        /// Referenced cells are persisted by their coordinates, because the data objects in
        /// CellsDatasUsingInFormula are not serialized.
        /// </summary>
        [JsonProperty] public Dictionary<string, CellCoordinates> CellsUsingInFormulaDict { get; private set; } = new Dictionary<string, CellCoordinates>();
        
        [JsonIgnore] public FormulaManager FormulaManager { get;
            private set; }
        
        [JsonIgnore] public List<CustomTableRowElementInputFieldData> CellsDatasUsingInFormula { get; private set; } = new List<CustomTableRowElementInputFieldData>();
        [JsonIgnore] public bool IsCellGatheringState { get; private set; }

        public void SetStateGatheringState(bool state)
        {
            IsCellGatheringState = state;
        }
        
        public CustomTableRowElementInputFieldData()
        {
            SetValue(string.Empty);
        }
        
        public CustomTableRowElementInputFieldData(string json) : base (json) { }

        public void SetPupilEditingFlag(bool value)
        {
            PupilEditing = value;
        }

        public void SetHint(string value)
        {
            Hint = value;
        }

        public void SetFormula(FormulaManager formulaManager,
            Dictionary<string, CellCoordinates> cellsUsingInFormulaDict, List<CustomTableRowElementInputFieldData> cellsDatasUsingInFormula)
        {
            FormulaManager = formulaManager;
            FormulaHolder = formulaManager.GetFormulaHolder();
            CellsUsingInFormulaDict = cellsUsingInFormulaDict;
            CellsDatasUsingInFormula = cellsDatasUsingInFormula;
        }

        public void SetCellCoordinates(CellCoordinates cellCoordinates)
        {
            CellCoordinates = cellCoordinates;
        }

        /// <summary>
        /// Requires a formula to be set, because FormulaManager is reset before it is nulled. The
        /// holder is reset in place, and both reference collections are replaced with new empty
        /// ones rather than cleared.
        /// </summary>
        public void ResetFormula()
        {
            FormulaManager.Reset();
            FormulaManager = null;
            FormulaHolder.Reset();
            CellsUsingInFormulaDict = new Dictionary<string, CellCoordinates>();
            CellsDatasUsingInFormula = new List<CustomTableRowElementInputFieldData>();
        }
        
        /// <summary>
        /// Any failure while parsing or applying falls back to storing the raw string as the value
        /// and locking the cell against pupil editing. Fields applied before the failure keep their
        /// new values.
        /// </summary>
        protected override void SetData(string json)
        {
            try
            {
                var parsed = JsonConvert.DeserializeObject<CustomTableRowElementInputFieldData>(json);
                TrySetText(parsed);
                TrySetPupilEditing(parsed);
                TrySetHint(parsed);
                TrySetFraction(parsed);
                TrySetFormulaData(parsed);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Caught exception in custom table row element data: " + ex);
                SetValue(json);
                PupilEditing = false;
            }
        }

        /// <summary>
        /// The live FormulaManager and the referenced data objects are not restored here. Only the
        /// holder, the coordinate map and this cell's own coordinates come from JSON.
        /// </summary>
        private void TrySetFormulaData(CustomTableRowElementInputFieldData parsed)
        {
            FormulaHolder = parsed.FormulaHolder;
            CellsUsingInFormulaDict = parsed.CellsUsingInFormulaDict;
            CellCoordinates = parsed.CellCoordinates;
        }

        private void TrySetPupilEditing(CustomTableRowElementInputFieldData parsed)
        {
            PupilEditing = parsed.PupilEditing;
        }

        private void TrySetText(CustomTableRowElementInputFieldData parsed)
        {
            SetValue(parsed.Value);
        }

        private void TrySetFraction(CustomTableRowElementInputFieldData parsed)
        {
            Fraction.SetNewFraction(parsed.Fraction.Value);
        }

        private void TrySetHint(CustomTableRowElementInputFieldData parsed)
        {
            // A null hint from JSON is normalised to an empty string.
            Hint = parsed.Hint;
            if (string.IsNullOrEmpty(Hint))
                Hint = string.Empty;
        }
    }
}
