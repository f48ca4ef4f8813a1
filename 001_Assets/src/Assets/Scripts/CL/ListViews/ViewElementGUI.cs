/*
 * Base for list-view elements that show one data object in a TextMeshPro label and report their
 * size for layout. SetData calls the subclass's UpdateGUI and shows the element for non-null data,
 * or hides it through UpdateGUIOnDisable for null. The width helpers subtract the summed
 * horizontal paddings of the assigned layout groups from the width of the dummy rect.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.ListViews {
    
    public abstract class ViewElementGUI<D> : DataHolderGUI<D> where D: class {

        [SerializeField] protected TextMeshProUGUI labelText;
        
        [SerializeField] protected RectTransform rectOfPrefabDummy;

        [SerializeField] protected List<LayoutGroup> layoutGroups = new List<LayoutGroup>();
        
        /// <summary>
        /// parent layout is the layout container of the model in the view
        /// </summary>
        [SerializeField] protected LayoutGroup parentLayout;
        
        /// <summary>
        /// text layout is the layout container of the text element in the view
        /// </summary>
        [SerializeField] protected LayoutGroup textLayout;

        protected abstract void UpdateGUI();

        public override void SetData(D data) {
            base.SetData(data);
            if(data != null) {
                UpdateGUI();
                ShowModel(true);
            }
            else {
                UpdateGUIOnDisable();
            }
        }

        protected virtual void UpdateGUIOnDisable() {
            ShowModel(false);
        }

        public float GetPreferredWidth() {
            return labelText.preferredWidth;
        }
        
        /// <summary>
        /// Example: a dummy width of 200, one layout group padded 10 and 10, and a text layout
        /// padded 5 and 5 give 200 - 30 = 170.
        /// </summary>
        public virtual float GetGUIWidthWithNoText() {
            return rectOfPrefabDummy.rect.width - GetSidePaddingsSum();
        }

        public float GetGUIHeight() {
            return rectOfPrefabDummy.rect.height;
        }
        
        protected virtual float GetSidePaddingsSum() {

            float sum = 0;
            foreach(LayoutGroup layoutGroup in layoutGroups) {
                sum += layoutGroup.padding.left + layoutGroup.padding.right;
            }

            // Unity's bool conversion skips layouts that are unassigned or destroyed. A layout
            // that is also listed in layoutGroups is counted twice.
            if(textLayout)  sum += textLayout.padding.left + textLayout.padding.right;
            if(parentLayout) sum += parentLayout.padding.left + parentLayout.padding.right;
            
            return sum;
        }
    }
}
