/*
 * Keeps a scene-wide registry of lesson control panels keyed by type string, for lookup and for
 * refreshing or disabling every panel's buttons at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class LessonManageGUIController : MonoBehaviour
{
    public static LessonManageGUIController Instance { get; private set; }

    readonly Dictionary<string, LessonManageGUI> LessonManageGuis =
        new Dictionary<string, LessonManageGUI>();

    public LessonManageGUI GUIByType(string type)
    {
        if (!LessonManageGuis.ContainsKey(type))
            return null;

        return LessonManageGuis[type];
    }

    void Awake()
    {
        // A second instance destroys its own GameObject unless PreloaderContent.outOfAccount is
        // set, in which case it replaces Instance.
        if (Instance == null) Instance = this;
        else
        {
            if (!PreloaderContent.outOfAccount)
                Destroy(gameObject);
            else
                Instance = this;
        }
    }

    public void AddLessonGUI(LessonManageGUI gui)
    {
        // The first panel registered for a type wins; later panels with the same key are ignored.
        if (!LessonManageGuis.ContainsKey(gui.ThisGUIType))
            LessonManageGuis.Add(gui.ThisGUIType, gui);
    }

    public void AllGUISetInteractButtons()
    {
        foreach (var gui in LessonManageGuis)
            gui.Value.SetInteractableButtons();
    }

    public void AllGUIDisableButtons()
    {
        foreach (var gui in LessonManageGuis)
            gui.Value.DisableCorrectedButtons();
    }
}
