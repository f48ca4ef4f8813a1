/*
 * Closes the generic GroupsView over tab groups, study group buttons and study entries so it can
 * be used as a concrete type.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.UI
{
    public class StudiesView
        : GroupsView
            <TabGroupData,
                StudyGroupGUI,
                StudiesTabEntryData,
                StudyUnitGUI,
                StudyClickableGroupsListView,
                StudiesTabEntryClickableListView>
    { }
}
