/*
 * Restricts the clickable list view to tab data and tab element views.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public abstract class TabClickableListView<D, M> : ClickableListView<D, M>
        where D : TabData
        where M : TabElementGUI<D>
    {

    }
}
