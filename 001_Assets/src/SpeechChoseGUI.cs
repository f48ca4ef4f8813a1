/*
 * Shows one selectable speech entry by its localisation id and handles deleting that custom voice.
 * Choosing the entry reports the id to TaskEditor. Deletion is confirmed through TaskEditor, then
 * requires an internet check. It clears every speech row that uses the id, deletes the custom clip
 * and, only if that succeeds, the custom text and local record. Warning shows a warning object for
 * two seconds of real time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SpeechChoseGUI : DataBinded {

    [SerializeField] Text _text;
    public string id;
    public string Id { get { return id; } }

    public Button deleteSound;

    public GameObject warning;

    public override void SetData(object data) {
        // Non-string data leaves id null, and the text is not updated.
        id = data as string;
        base.SetData (id);

        if (id == null) return;

        _text.text = LanguageControl.languagecontrol.GetbyIndex(id);
    }


    public override void EditData() {
        TaskEditor.Instance.OnSpeechChoosen (id);
    }

    public void ActiveCaution()
    {
        // The first callback confirms and runs DeleteSound. The second only hides the delete
        // panel.
        TaskEditor.Instance.DeleteVoice(()=>DeleteSound(), () =>
        {
            TaskEditor.Instance.ShowDeleteSoundPanel(false);
        });
    }

    public void DeleteSound()
    {
        LoadingProgress.isOn = true;
        // The progress message is shown before the internet check completes.
        LoadingProgress.instance.StaffRedMessageShow(true, "interface_label_316", MasterSettings.Instance.BlockedWindow, true);

        Statistics.CheckInternetWithCallback((bool internetConnect) =>
        {
            // Without a connection, an error message is shown and nothing is changed.
            if (!internetConnect)
            {
                LoadingProgress.instance.StaffRedMessageShow(false, "interface_label_318", MasterSettings.Instance.BlockedWindow, true);
                return;
            }
            var speeches = TaskEditor.Instance.TaskSpeechesList.DataElements;
            // Rows that use this id are blanked to empty strings rather than removed, and the list
            // is reassigned so the change is applied.
            speeches.ForEach(
                item => {                                
                    var obj = item as SpeechEditGUI.SpeechData;
                    if (obj != null && obj.id == id)
                    {
                        obj.id = "";
                        obj.value = "";
                    }
                });
        
            TaskEditor.Instance.TaskSpeechesList.DataElements = speeches;


            SoundResourceLoader.Instance.DeleteCustomClip(id, (bool deletingVoice) =>
            {
                // The custom text and local entry are removed only when deleting the clip reports
                // success.
                if (!deletingVoice) return;

                SettingsController.Instance.DeleteCustomText(id);
                TaskEditor.Instance.DeleteFromLocal(id);
                TaskEditor.Instance.SetSpeech(true);
            });
        }, SettingsController.Instance.NoInternetWindow);

        // The delete panel is hidden right away, without waiting for the internet callback.
        TaskEditor.Instance.ShowDeleteSoundPanel(false);
    }


    public void Warning()
    {
        warning.SetActive(true);
        StartCoroutine("WarningCounter", 2f);
    }
    System.Collections.IEnumerator WarningCounter(float time)
    {
        // realtimeSinceStartup ignores Time.timeScale, so the two seconds still pass while the
        // game is paused.
        float pauseEndTime = Time.realtimeSinceStartup + time;
        yield return new CustomWaitForBoolean(() => { return Time.realtimeSinceStartup < pauseEndTime; }, () =>
        {
            warning.SetActive(false);
        });
    }
}
