/*
 * Adds a group list on top of the unit list. Opening a group stores its ID, rebuilds the group
 * list so the stored group is marked opened, then rebuilds the unit list for it. When the stored
 * ID is empty or missing from the new list, UpdateGroupList marks the first group and calls
 * OpenGroup for it. That re-enters UpdateGroupList once, and the second pass finds the ID and
 * stops. For groups [A, B] and no stored ID: A is marked, OpenGroup("A") runs, the rebuild finds
 * A, and the units for A are built.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using NTextCat.Commons;
using UnityEngine;

namespace CL.UI
{
    public abstract class TabControllerGroupAndUnitView 
        <GD, GM, UD, UM, T, D>
        : TabControllerUnitView<UD, UM, D>
        where GD : TabGroupData
        where GM : TabGroupGUI<GD>
        where UD : UnitOfGroupData
        where UM : UnitOfGroupGUI<UD>
        where T : TabClickableGroupsListView<GD, GM>
        where D : UnitsOfGroupClickableListView<UD, UM>
    {
        /// <summary>
        /// Empty means no group has been opened yet.
        /// </summary>
        protected string groupIdOfOpenedGroup = "";
    
        [SerializeField] protected T groupsActiveView;
    
        protected abstract List<GD> BuildGroupList();

        protected override void Init()
        {
            base.Init();
            groupsActiveView.Init();
        }

        public void OpenGroup(string groupId)
        {
            groupIdOfOpenedGroup = groupId;
            CloseCurrentGroup();
            UpdateUnitsOfGroupList();
        }

        public virtual void UpdateGroupList()
        {
            List<GD> groupData = BuildGroupList();
            // A new list holding the same group objects, so the states set on it also apply to the
            // elements handed to the view.
            List<GD> unionData = new List<GD>();
            
            unionData.AddRange(groupData);

            bool isOpened = SetOpenedStateToDataIfNecessary(unionData);

            groupsActiveView.DataElements = groupData;

            if (!isOpened)
            {
                OpenGroup(groupData[0].Id);
            }
        }

        protected virtual bool SetOpenedStateToDataIfNecessary(List<GD> unionData)
        {
            if (unionData.Count > 0)
            {
                unitsOfGroupActiveView.gameObject.SetActive(true);

                foreach (GD data in unionData)
                {
                    data.SetClosedState();
                }

                if (!StringExtensions.IsNullOrEmpty(groupIdOfOpenedGroup))
                {
                    int index = unionData.FindIndex(data => data.Id == groupIdOfOpenedGroup);

                    if (index != -1)
                    {
                        unionData[index].SetOpenedState();

                        return true;
                    }
                }

                unionData[0].SetOpenedState();

                return false;
            }
            else
            {
                // With no groups, the unit view is hidden and true is returned, so nothing is
                // opened.
                unitsOfGroupActiveView.gameObject.SetActive(false);

                return true;
            }
        }
    
    
        private void CloseCurrentGroup()
        {
            UpdateGroupList();
        }
    }
}
