/*
 * Tooltip handler that shows the given text as is, with no dictionary lookup.
 */
using UnityEngine;

public class UnTranslatedToolTipHandler : ToolTipHandler
{
    protected override string GetTextToolTip(string textId)
    {        
        return textId;
    }
}
