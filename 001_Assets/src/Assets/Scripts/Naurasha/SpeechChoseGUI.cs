/*
 * Shows one selectable voice entry by id and routes choosing and deleting it through the shared
 * TaskEditor instance. Deletion runs only after confirmation and a successful internet check, then
 * blanks every speech slot in the editor's list that uses this id. Warning briefly shows a warning
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class SpeechChoseGUI : DataBinded
    {
        [SerializeField] private Text _text;
        public Button deleteSound;

        public string id;

        public string Id
        {
            get { return id; }
        }
        public override void SetData(object data)
        {
            // Non-string data yields null, which still reaches the base class; the label then
            // keeps its old text.
            id = data as string;
            base.SetData(id);

            if (id == null)
                return;
            
            _text.text = LanguageControl.languagecontrol.GetCustomByIndex(id);
        }

        public override void EditData()
        {
            TaskEditor.Instance.OnSpeechChoosen(id);
        }

        public GameObject warning;
        public void ActiveCaution()
        {

            TaskEditor.Instance.DeleteVoice(() => 
            { DeleteSound();},()=> { TaskEditor.Instance.ShowDeleteSoundPanel(false); });
        }
        public void DeleteSound()
        {
            LoadingProgress.isOn = true;
            LoadingProgress.instance.StaffRedMessageShow(true, "interface_label_316", MasterSettings.Instance.BlockedWindow, true);
            InternetChecker.CheckInternetWithCallback((internetConnect) =>
            {
                if(!internetConnect)
                {
                    LoadingProgress.instance.StaffRedMessageShow(false, "interface_label_318", MasterSettings.Instance.BlockedWindow, true);
                    return;
                }

                // Matching entries are cleared in place rather than removed, so the slot count
                // stays the same; assigning the list back through DataElements hands the edited
                // list to the property setter.
                var list = TaskEditor.Instance.TaskSpeechesList.DataElements;
                list.ForEach((item) =>
                {
                    var data = item as SpeechEditGUI.SpeechData;
                    if(data != null)
                    {
                        if(data.id == id)
                        {
                            data.id = "";
                            data.value = "";
                        }
                    }
                });

                TaskEditor.Instance.TaskSpeechesList.DataElements = list;
                LoadingProgress.instance.RedProgramMessageShow("interface_label_318", MasterSettings.Instance.BlockedWindow, 3f, true);
            }, SettingsController.Instance.NoInternetWindow);
            
            // This call sits outside the connectivity callback, so the panel is hidden whatever
            // the check reports.
            TaskEditor.Instance.ShowDeleteSoundPanel(false);
        }

        public void Warning()
        {
            warning.SetActive(true);
            // Started by name, so renaming WarningCounter breaks it without a compile error.
            StartCoroutine("WarningCounter", 2f);
        }

        private IEnumerator WarningCounter(float time)
        {
            // Real time keeps the delay independent of Time.timeScale.
            float pauseEndTime = Time.realtimeSinceStartup + time;

            yield return new CustomWaitForBoolean(() => { return Time.realtimeSinceStartup < pauseEndTime; },
                () => { warning.SetActive(false); });
        }
    }
}
