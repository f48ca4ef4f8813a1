/*
 * Drives a panel for saving, updating or deleting a block's template. Init stores the block,
 * copies its template label into the input field, hides all three buttons when that label is a
 * default name, and rebinds the button handlers. OnLabelChanged recomputes which buttons are shown
 * as the label is edited. RemoveTemplate asks the custom-template controller to delete the
 * template and reports the outcome in a status message.
 */
using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts.CL;


namespace CL.UI
{
    public class BlockSaverView : MonoBehaviour, IEntityView<Block> {
        [SerializeField] private Button saveNewTemplateButton;
        [SerializeField] private Button updateTemplateButton;
        [SerializeField] private Button deleteTemplateButton;

        [SerializeField] private TMPro.TMP_InputField labelInputField;

        /// <summary>
        /// Set by Init; RemoveTemplate and OnLabelChanged read its TemplateLabel, so Init must run
        /// before either of them.
        /// </summary>
        private Block block;

        public void InitAndActivateView(Block entity)
        {
            Init(entity);
            ActivateView();
        }

        public void ActivateView()
        {
            gameObject.SetActive(true);
        }

        public void DeactivateView()
        {
            gameObject.SetActive(false);
        }

        public void Init(Block entity) {
            this.block = entity;
            SetTemplateLabel();
            // A default-named template gets no buttons at all; otherwise the buttons keep whatever
            // active state they already had.
            if(TemplatesTabController.Instance.IsDefaultNameOccupied(block.TemplateLabel))
            {
                SetButtonsState(false, false, false);
            }
            // Clearing listeners first keeps repeated Init calls from stacking duplicate handlers
            // on each button.
            saveNewTemplateButton.onClick.RemoveAllListeners();
            updateTemplateButton.onClick.RemoveAllListeners();
            deleteTemplateButton.onClick.RemoveAllListeners();

            this.saveNewTemplateButton.onClick.AddListener(SaveNewTemplate);
            this.updateTemplateButton.onClick.AddListener(UpdateTemplate);
            this.deleteTemplateButton.onClick.AddListener(RemoveTemplate);

        }

        public async void SaveNewTemplate()
        {
        }

        public async void UpdateTemplate()
        {
        }

        public void RemoveTemplate()
        {
            // Deletes by the block's stored label, not by the text currently in the input field.
            string name = block.TemplateLabel;

            if(CustomTemplatesController.Instance.TryDeleteTemplate(name))
            {
                Debug.Log("removed template " + name);
                ConnectionStatus.Instance.ShowMessage(true, LanguageControl.languagecontrol.GetbyIndex("template_removed"));
            }
            else
            {
                Debug.LogError("template " + name + " was not deleted");
                ConnectionStatus.Instance.ShowMessage(true, LanguageControl.languagecontrol.GetbyIndex("template_remove_failed"));
            }
        }

        //Buttons
        public void OnLabelChanged(string newLabel)
        {
            // Checks the block's own label, not newLabel, so delete and update stay hidden for
            // default-named blocks whatever is typed. When newLabel is already taken, update is
            // offered only if the text still equals the block's own label, for example when the
            // text is unchanged.
            bool nameOccupied = TemplatesTabController.Instance.IsDefaultNameOccupied(block.TemplateLabel); 
            deleteTemplateButton.gameObject.SetActive(!nameOccupied);
            if(CustomTemplatesController.Instance.IsNameAvailable(newLabel))
            {
                saveNewTemplateButton.gameObject.SetActive(true);
                updateTemplateButton.gameObject.SetActive(!nameOccupied);
            }
            else
            {
                saveNewTemplateButton.gameObject.SetActive(false);
                updateTemplateButton.gameObject.SetActive(block.TemplateLabel==newLabel);
            }
        }

        //Служебные методы

        private void SetTemplateLabel()
        {
            labelInputField.text = block.TemplateLabel;
        }

        private void SetButtonsState(bool save, bool update, bool delete)
        {
            saveNewTemplateButton.gameObject.SetActive(save); updateTemplateButton.gameObject.SetActive(update); deleteTemplateButton.gameObject.SetActive(delete);
        }

    }

    public class DefaultGroupsView
    {
    }

}
