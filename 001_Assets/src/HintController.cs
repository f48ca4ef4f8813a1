/*
 * Singleton registry that maps each hint name to the Hint components using it, so callers can
 * show, disable or hide hints by name. It re-runs every hint's own quest check whenever
 * QuestController reports a new state or stage. It subscribes in Start and unsubscribes in
 * OnDestroy, so QuestController.Instance must exist at both points.
 */
using System.Collections.Generic;
using UnityEngine;

public class HintController : MonoBehaviour
{
    private readonly Dictionary<string, List<Hint>> hints = new Dictionary<string, List<Hint>>();

    #region Properties
    public static HintController Instance { get; private set; }

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// The first instance becomes Instance. A later one is destroyed unless
    /// PreloaderContent.outOfAccount is set, in which case it replaces the current Instance.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }


    void Start()
    {
        QuestController.Instance.OnStateReady += UpdateHintsShowed;
        QuestController.Instance.OnStageReady += UpdateHintsShowed;
    }

    void OnDestroy()
    {
        QuestController.Instance.OnStateReady -= UpdateHintsShowed;
        QuestController.Instance.OnStageReady -= UpdateHintsShowed;
    }

    #endregion

    #region Hint management
    public void AddHint(Hint hint)
    {
        // Hints with no name are not registered.
        if (string.IsNullOrEmpty(hint.HintName))
        {
            return;
        }

        if (hints.ContainsKey(hint.HintName))
        {
            hints[hint.HintName].Add(hint);
        }
        else
        {
            hints.Add(hint.HintName, new List<Hint> { hint });
        }
    }

    public void RemoveHint(string hintName)
    {
        if (hints.ContainsKey(hintName))
        {
            // This drops the whole list for the name, so every hint sharing it is unregistered.
            hints.Remove(hintName);
        }
    }

    public void HintShow(string hintName, bool show)
    {
        // Unknown names are ignored.
        if (!hints.ContainsKey(hintName))
        {
            return;
        }
        if (show)
        {
	        foreach (var hint in hints[hintName])
	        {
		        hint.Show();
	        }
        }
        else
        {
	        foreach (var hint in hints[hintName])
	        {
		        hint.DisableHint();
	        }
        }
    }

    public void UpdateHintsShowed()
    {
	    foreach (KeyValuePair<string, List<Hint>> kvp in hints)
	    {
		    foreach (Hint hint in kvp.Value)
		    {
			    hint.CheckAndShowHint();
		    }
	    }
    }

    public void HideAllHint()
    {
        foreach (KeyValuePair<string, List<Hint>> kvp in hints)
        {
	        foreach (Hint hint in kvp.Value)
	        {
		        // Unlike DisableHint, this only calls Switchable.Hide, which deactivates the hint
		        // object and clears isShown.
		        hint.Hide();
	        }
        }
    }
    #endregion
}
