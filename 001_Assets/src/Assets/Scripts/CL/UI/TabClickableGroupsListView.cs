/*
 * Narrows the tab list view to group data and group elements, adding nothing else.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public abstract class TabClickableGroupsListView<D, M> : TabClickableListView<D, M>
        where D : TabGroupData
        where M : TabGroupGUI<D>
    {
        
    }
}
