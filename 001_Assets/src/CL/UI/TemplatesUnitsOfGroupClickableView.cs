/*
 * Template list view that reports whether any held template label equals a name exactly, case
 * included.
 */
using System.Linq;
using Assets.Scripts.CL.UI;

namespace CL.UI
{
    public class TemplatesUnitsOfGroupClickableView : UnitsOfGroupClickableListView<TemplateUnitGUIData, TemplateUnitGUI>
    {
        public bool IsDefaultNameOccupied(string name)
        {
            return dataElements.Any(data => data.Label == name);
        }
    }
}
