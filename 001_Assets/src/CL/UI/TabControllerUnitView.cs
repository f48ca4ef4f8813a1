/*
 * Base for tab controllers that show one list of units. Awake runs Init, which initializes the
 * unit view, and UpdateUnitsOfGroupList replaces the view's data with what the subclass's
 * BuildUnitsOfGroupList returns. It can also report the content height to a work panel offsetter.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using CL.UI.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI
{
    public abstract class TabControllerUnitView
        <UD, UM, D>
        : MonoBehaviour 
        where UD : UnitOfGroupData
        where UM : UnitOfGroupGUI<UD>
        where D : UnitsOfGroupClickableListView<UD, UM>
    {
        [SerializeField] protected RectTransform contentRect;
        [SerializeField] protected LayoutGroup layoutGroup;
        [SerializeField] protected D unitsOfGroupActiveView;
        [SerializeField] private WorkPanelHeightOffseter workPanelHeightOffseter;
        
        public void UpdateWorkPanelOffset(bool state)
        {
            // True passes the current content height to the offsetter; false resets its offset.
            if (state)
            {
                workPanelHeightOffseter.UpdateWorkPanelHeightOffset(GetContentRectHeight());
            }
            else
            {
                workPanelHeightOffseter.ResetWorkPanelHeightOffset();
            }
        }

        public float GetContentRectHeight()
        {
            // Layouts are rebuilt immediately so sizeDelta reflects the current content rather
            // than the previous layout pass.
            layoutGroup.FindAndRebuildLayoutGroupsImmediate();
            return contentRect.sizeDelta.y;
        }
        
        protected virtual void Awake()
        {
            Init();
        }
        
        protected virtual void Init()
        {
            unitsOfGroupActiveView.Init();
        }

        protected abstract List<UD> BuildUnitsOfGroupList();

        public void UpdateUnitsOfGroupList()
        {
            unitsOfGroupActiveView.DataElements = BuildUnitsOfGroupList();
        }
    }
}
