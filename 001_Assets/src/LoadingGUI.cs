/*
 * Adds to the loading bar a main window and the name of what is loading. It keeps the name from
 * StartLoading and hides the whole window, along with the bar, on FinishLoading.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingGUI : LoadingBarGUI
{
    [SerializeField]
    protected GameObject mainWindow = default;

    [SerializeField]
    protected Text progressInfo = default;

    protected string loadingObjName = "";

    public bool LoadingGUIShowed => mainWindow.activeSelf;
    public override void StartLoading(long loadingCount, string loadingObjName)
    {
        this.loadingObjName = loadingObjName;
        base.StartLoading(loadingCount, loadingObjName);
    }

    public override void FinishLoading()
    {
        Debug.Log("Finish loading. Off loading gui");
        base.FinishLoading();
        mainWindow.SetActive(false);
    }

    /// <summary>
    /// Localization key for a loading label.
    /// </summary>
    protected const string LOADING = "interface_label_919";
}
