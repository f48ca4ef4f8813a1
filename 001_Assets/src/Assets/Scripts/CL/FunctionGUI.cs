/*
 * Describes one formula operation by its single-character symbol. The symbol is shown on a
 * clickable element that inserts it at the caret of the custom formula editor.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class FunctionData
    {
        public char FunctionSymbol { get; private set; }
        
        public FunctionData(char functionSymbol)
        {
            FunctionSymbol = functionSymbol;
        }
    }
    
    public class FunctionGUI : ClickableDataHolderGUI<FunctionData>
    {
        [SerializeField] private TextMeshProUGUI text;

        public override void SetData(FunctionData data)
        {
            base.SetData(data);
            text.SetText(data.FunctionSymbol.ToString());
        }

        /// <summary>
        /// Uses the shown text, which SetData sets from the symbol.
        /// </summary>
        public override void OnClick()
        {
            CustomFormulaCreator.Instance.InsertTextAtCaretPosition(text.text);
        }
    }
}
