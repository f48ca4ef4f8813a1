/*
 * Generic holder that pairs a clickable list of groups with a clickable list of one group's units.
 * The type parameters tie each list's data type to its GUI type.
 */
using UnityEngine;

using Assets.Scripts.CL.UI;


namespace CL.UI
{
    public class GroupsView<GD, GM, UD, UM, T, D> : MonoBehaviour where GD : TabGroupData where GM : TabGroupGUI<GD>
    where UD : UnitOfGroupData where UM : UnitOfGroupGUI<UD> where T : TabClickableGroupsListView<GD, GM>
    where D : UnitsOfGroupClickableListView<UD, UM>
    {
        [SerializeField] protected T groupsView;
        [SerializeField] protected D unitsOfGroupView;

        /// <summary>
        /// Both serialized lists must be assigned in the inspector, because Awake calls Init on
        /// each of them.
        /// </summary>
        private void Awake()
        {
            this.groupsView.Init();
            this.unitsOfGroupView.Init();
        }

        public T GetGroupsView()
        {
            return groupsView;
        }

        public D GetUnitsOfGroupView()
        {
            return unitsOfGroupView;
        }

    }
}
