/*
 * Drives the save, update and delete buttons and the label field of a block's template panel.
 * Awake copies the block's label into the input field and hides every button when
 * TemplatesTabController reports that label as an occupied default name. OnLabelChanged then
 * recomputes which buttons show as the user types. RemoveTemplate deletes the template stored
 * under the block's current label and reports the outcome through ConnectionStatus.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CL.UI;

namespace Assets.Scripts.CL.UI
{
    public class BlockSaver : MonoBehaviour
    {
        [SerializeField] private Block block;

        [SerializeField] private Button saveNewTemplateButton;
        [SerializeField] private Button updateTemplateButton;
        [SerializeField] private Button deleteTemplateButton;

        [SerializeField] private TMP_InputField labelInputField;


        private void Awake()
        {
            SetTemplateLabel();
            // This only hides buttons; when the label is not an occupied default name, the buttons
            // keep the active state they were given in the scene.
            if (global::CL.UI.TemplatesTabController.Instance.IsDefaultNameOccupied(block.TemplateLabel))
                SetButtonsState(false, false, false);

        }

        private void SetTemplateLabel()
        {
            labelInputField.text = block.TemplateLabel;
        }

        private void SetButtonsState(bool save, bool update, bool delete)
        {
            saveNewTemplateButton.gameObject.SetActive(save);
            updateTemplateButton.gameObject.SetActive(update);
            deleteTemplateButton.gameObject.SetActive(delete);
        }

        public async void SaveNewTemplate()
        {


        }

        public async void UpdateTemplate()
        {

        }

        public void RemoveTemplate()
        {
            string label = block.TemplateLabel;
            // The template is picked by the label stored on the block, not by the input field, so
            // typed but unsaved text does not change what gets deleted.
            if (CustomTemplatesController.Instance.TryDeleteTemplate(label))
            {
                Debug.Log($"removed template " + label);
                ConnectionStatus.Instance.ShowMessage(true, LanguageControl.languagecontrol.GetbyIndex("template_removed"));
            }
            else
            {
                Debug.LogError($"template " + label + " was not deleted");
                ConnectionStatus.Instance.ShowMessage(true, LanguageControl.languagecontrol.GetbyIndex("template_remove_failed"));
            }
        }

        public void OnLabelChanged(string newLabel)
        {
            // This checks the block's stored label, not newLabel, so the delete and update rules
            // follow the saved name rather than the text being typed.
            bool isDefaultLabel = global::CL.UI.TemplatesTabController.Instance.IsDefaultNameOccupied(block.TemplateLabel);
            deleteTemplateButton.gameObject.SetActive(!isDefaultLabel);

            if (CustomTemplatesController.Instance.IsNameAvailable(newLabel))
            {
                saveNewTemplateButton.gameObject.SetActive(true);
                updateTemplateButton.gameObject.SetActive(!isDefaultLabel);
            }
            else
            {
                saveNewTemplateButton.gameObject.SetActive(false);
                // When the name is taken, update stays available only if the typed text equals the
                // block's own label, e.g. a block labelled "A" retyped as "A".
                updateTemplateButton.gameObject.SetActive(block.TemplateLabel == newLabel);
            }
        }

    }
}
