/*
 * Relays toggle clicks to SettingsPanel and uses wasClicked so that a type change is forwarded
 * once per user click. Click sets the flag and reports the task toggle. Each ToggleType handler
 * consumes the flag, forwards the toggle state and marks free-form selection. The three measure
 * handlers first recompute the flag through CheckCurrentLesson, so they act only when the current
 * lesson id is 0 and FilterClick was called since the last handled change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleBroadCast : MonoBehaviour
{

    private bool wasClicked = false;

    public bool click { get { return wasClicked; } set { wasClicked = value; } }

    private bool filterClick = false;

    public void FilterClick()
    {
        filterClick = true;
    }

    /// <summary>
    /// The argument is ignored; the call only clears a pending click.
    /// </summary>
    public void Cast(bool b)
    {
        if(wasClicked == true)
        {
            wasClicked = false;
        }         
    }

    /// <summary>
    /// The flag is set before ChangeTask so the type handlers fired by this click see it.
    /// </summary>
    public void Click()
    {
        Toggle t = GetComponent<Toggle>();
        
        // variable indicate toggling changed
        wasClicked = true; 
        
        SettingsPanel.settingsPanel.ChangeTask(gameObject, t.isOn);               
    }

    public void ToggleTypeInfo()
    {
        if (wasClicked == false)
            return;
        wasClicked = false;
        
        Toggle t = GetComponent<Toggle>();
        SettingsPanel.settingsPanel.ToggleTypeInfo(t.isOn);

        SettingsPanel.settingsPanel.IsFreeFormSelected = true;
    }

    /// <summary>
    /// CheckCurrentLesson overwrites any flag set by Click. Example: with lesson id 3, the flag
    /// becomes false and nothing is forwarded.
    /// </summary>
    public void ToggleTypeMeasure()
    {
        CheckCurrentLesson(SettingsPanel.settingsPanel._currentLessonId);

        if (wasClicked == false)
            return;

        wasClicked = false;

        Toggle t = GetComponent<Toggle>();

        SettingsPanel.settingsPanel.ToggleTypeMeasure(t.isOn);

        SettingsPanel.settingsPanel.IsFreeFormSelected = true;
        filterClick = false;
    }

    public void ToggleTypeCompareMeasure()
    {
        CheckCurrentLesson(SettingsPanel.settingsPanel._currentLessonId);

        if (wasClicked == false)
            return;

        wasClicked = false;
        
        Toggle t = GetComponent<Toggle>();
       
        SettingsPanel.settingsPanel.ToggleTypeCompareMeasure(t.isOn);

        SettingsPanel.settingsPanel.IsFreeFormSelected = true;
        filterClick = false;
    }

    public void ToggleTypePlayMeasure()
    {
        CheckCurrentLesson(SettingsPanel.settingsPanel._currentLessonId);

        if (wasClicked == false)
            return;

        wasClicked = false;

        Toggle t = GetComponent<Toggle>();

        SettingsPanel.settingsPanel.ToggleTypePlayMeasure(t.isOn);

        SettingsPanel.settingsPanel.IsFreeFormSelected = true;
        filterClick = false;
    }

    /// <summary>
    /// Sets wasClicked to true only for lesson 0 with a pending FilterClick, otherwise false.
    /// </summary>
    private void CheckCurrentLesson(int lesson)
    {
        if (lesson == 0 && filterClick)
        {
            wasClicked = true;
        }
        else
        {
            wasClicked = false;
        }
    }
}
