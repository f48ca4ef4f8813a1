/*
 * Show replaces any current blocker canvas with a fresh instance of a prefab that is loaded from
 * Resources once, when the class is first used; Close destroys the current instance if there is
 * one.
 */
using UnityEngine;

public static class BlockerWindowController
{
    private const string PATH_TO_PREFAB = "UI/Blocker Canvas";

    private static GameObject blockerWindowPrefab;
    private static GameObject currentBlockerWindow;

    static BlockerWindowController()
    {
        blockerWindowPrefab = Resources.Load<GameObject>(PATH_TO_PREFAB);
    }

    public static void Show()
    {
        Close();
        currentBlockerWindow = Object.Instantiate(blockerWindowPrefab);
    }

    public static void Close()
    {
        if (currentBlockerWindow != null)
        {
            Object.Destroy(currentBlockerWindow);
        }
    }
}
