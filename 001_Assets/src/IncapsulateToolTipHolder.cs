/*
 * Tooltip holder that can take its texts from per-state delegates. Texts from the base class's
 * toolTipTexts win when present. Otherwise the delegate for the current state is called each time
 * the text is read, so the text can change without registering it again.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class IncapsulateToolTipHolder :
    ToolTipHolder
{
    private const int HIGHLIGHTED_INDEX = 0;
    private const int DISABLE_INDEX = 1;
    private const int SELECTED_INDEX = 2;

    /// <summary>
    /// Indexed by the three constants above; an unset slot yields a null tooltip text.
    /// </summary>
    private readonly Func<string>[] funcs = new Func<string>[3];    

    protected override string CurrentToolTipText => ToolTipTextByHolderState(CurrentHolderState);

    public void SetHighlightedText(Func<string> highlightedText)
    {
        funcs[HIGHLIGHTED_INDEX] = highlightedText;
    }

    public void SetSelectedText(Func<string> selectedText)
    {
        funcs[SELECTED_INDEX] = selectedText;
    }

    public void SetDisableText(Func<string> disableText)
    {
        funcs[DISABLE_INDEX] = disableText;
    }

    protected override string ToolTipTextByHolderState(ToolTipHolderState state)
    {
        if (toolTipTexts != null && toolTipTexts.Count > 0)
        {
            var result = base.ToolTipTextByHolderState(state);
            // A result that is empty, or is the two-character string of quotes, counts as missing
            // and falls through to the delegates.
            if (!string.IsNullOrEmpty(result) && result != "\"\"")
                return result;
        }

        // States other than Highlighted, Selected and Disable use the highlighted delegate.
        return state switch
        {
            ToolTipHolderState.Highlighted => funcs[HIGHLIGHTED_INDEX]?.Invoke(),
            ToolTipHolderState.Selected => funcs[SELECTED_INDEX]?.Invoke(),
            ToolTipHolderState.Disable => funcs[DISABLE_INDEX]?.Invoke(),
            _ => funcs[HIGHLIGHTED_INDEX]?.Invoke(),
        };
    }
}
