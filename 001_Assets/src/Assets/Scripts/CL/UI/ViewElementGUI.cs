/*
 * Base row GUI that binds a data item, shows itself only when the data is non-null, and reports
 * its size for layout.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public abstract class ViewElementGUI<T> : ClickableDataHolderGUI<T> where T : class
    {
        [SerializeField] protected TextMeshProUGUI labelText;
        [SerializeField] protected Button button;
        [SerializeField] protected RectTransform rectOfPrefabDummy;
        [SerializeField] protected LayoutGroup parentLayout;
        [SerializeField] protected LayoutGroup textLayout;

        [SerializeField] private ButtonWithExtendedGUIUpdate buttonWithExtendedGUIUpdate;

        public override void SetData(T data)
        {
            base.SetData(data);

            // Null data hides the row without running InitGUI, so subclasses that override InitGUI
            // may assume data is set.
            if (data != null)
            {
                InitGUI();
                ShowModel(true);
            }
            else
                ShowModel(false);
        }

        protected virtual void InitGUI()
        {
            // Removing the old listeners first means a reused row calls OnClick once per click,
            // not once per earlier SetData.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);
        }

        public void SetStateOfActiveness(bool state)
        {
            buttonWithExtendedGUIUpdate?.SetStateToButton(state);
        }

        public float GetPreferredWidth()
        {
            return labelText.preferredWidth;
        }
        public virtual float GetGUIWidthWithNoText()
        {
            // Width of the prefab dummy minus the horizontal paddings of both layouts. For
            // example, a width of 200 with paddings of 10, 10, 5 and 5 gives 170.
            return rectOfPrefabDummy.rect.width - GetPaddingsSum();

        }
        public float GetGUIHeight()
        {
            return rectOfPrefabDummy.rect.height;
        }
        protected float GetPaddingsSum()
        {
            return textLayout.padding.left + textLayout.padding.right + parentLayout.padding.left + parentLayout.padding.right;
        }
    }
}
