/*
 * Grid item for a template: non-null data fills its picture and label and binds its button, while
 * null hides the model.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI
{
    public abstract class TemplateUnitGUI : UnitOfGroupGUI<TemplateUnitGUIData>
    {
        [SerializeField] private Image unitPicture;

        public override void SetData(TemplateUnitGUIData data)
        {
            base.SetData(data);
            if (data != null)
            {
                InitTemplateUnit();
                ShowModel(true);
            }
            else
            {
                ShowModel(false);
            }
        }

        private void InitTemplateUnit()
        {
            unitPicture.sprite = data.UnitImage;
            labelText.text = data.Label;

            // Clearing listeners first keeps a reused item from firing OnClick once for each
            // earlier SetData call.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);
        }
    }
}
