/*
 * Template unit list that checks whether any current element's Label equals a name, using
 * case-sensitive ordinal comparison.
 */
using Assets.Scripts.CL.UI;
using System.Linq;

namespace CL.UI
{
    public class TemplatesUnitsOfGroupView : UnitsOfGroupListView<TemplateUnitGUIData, TemplateUnitGUI>
    {
        public bool IsDefaultNameOccupied(string name)
        {
            return dataElements.Any(data => data.Label == name);
        }
    }

}
