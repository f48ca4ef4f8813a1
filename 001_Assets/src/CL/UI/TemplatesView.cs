/*
 * Closes GroupsView over template units, leaving the group data and group button types open to
 * subclasses.
 */
using Assets.Scripts.CL.UI;

namespace CL.UI
{
    public class TemplatesView<D, T> :
        GroupsView
            <
                D,
                T,
                TemplateUnitGUIData,
                TemplateUnitGUI,
                TabClickableGroupsListView<D, T>,
                TemplatesUnitsOfGroupClickableView>
        where D : TabGroupData
        where T : TabGroupGUI<D>
    { }
}
