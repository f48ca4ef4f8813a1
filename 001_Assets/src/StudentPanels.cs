/*
 * Singleton panel for picking a student and passing the chosen id to a caller's action.
 * OpenChooseStudentPanel shows the list, sets the button label from the language lookup, and gives
 * the button a single listener that calls back with the selected student's id.
 */
using Assets.Scripts.CL;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StudentPanels : MonoBehaviour
{
    [SerializeField] private TMP_Text buttonText;
    [SerializeField] private Button button;
    [SerializeField] private ChooseStudentPanel chooseStudentPanel;
    [SerializeField] private GameObject createStudentPanel;
    
    private const string CHOOSE_STUDENT_LABEL = "newcl_label_1316";
    
    public static StudentPanels Instance { get; private set; }
    
    private void Awake()
    {
        SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
    }

    public ChooseStudentPanel.ChosenStudent ChosenStudent => chooseStudentPanel.Student;
    
    public void SwitchCreateStudentPanel(bool state)
    {
        createStudentPanel.SetActive(state);
    }
    
    public void UpdateStudentList()
    {
        chooseStudentPanel.FillStudentList();
    }
    
    public void OpenChooseStudentPanel(string buttonLabel, Action<long> callback)
    {
        chooseStudentPanel.gameObject.SetActive(true);
        buttonText.text = LanguageControl.languagecontrol.GetbyIndex(buttonLabel);
        // Clearing the old listeners first leaves only the latest caller's callback attached to
        // the button.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            var id = chooseStudentPanel.Student.ID;
            // An id of zero or below counts as no selection. The callback is skipped and a red
            // message from the CHOOSE_STUDENT_LABEL key is shown instead.
            if (id > 0)
            { 
                callback(id);
            }
            else
            {
                LoadingProgress.instance.RedProgramMessageShow(CHOOSE_STUDENT_LABEL);                
            }
        });
    }
}
