/*
 * Base for loading bars: shows a slider while something loads, sets its value as progress comes in
 * and hides it when done. loadingCount is stored as a float, so subclasses that divide by it get a
 * fractional result.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingBarGUI : MonoBehaviour
{
    [SerializeField]
    protected Slider bigLoadingBar = default;
    protected float loadingCount;

    public virtual void StartLoading(long loadingCount, string loadingObjName)
    {
        // This overload resets the value to 0 but leaves maxValue as it is, so callers must set
        // the range themselves.
        this.loadingCount = loadingCount;
        SetBarValue(0);
        bigLoadingBar.gameObject.SetActive(true);
    }
    public virtual void StartLoading(long loadingCount) => StartLoading(loadingCount, null);

    public virtual void StartLoading(long loadingTotal, long loadedAlready)
    {
        loadingCount = loadingTotal;
        // The total becomes the slider's range, so the bar starts at loadedAlready out of
        // loadingTotal.
        bigLoadingBar.maxValue = loadingTotal;
        SetBarValue((int)loadedAlready);
        bigLoadingBar.gameObject.SetActive(true);
    }

    public virtual void FinishLoading()
    {
        bigLoadingBar.gameObject.SetActive(false);
    }

    public virtual void SetBarValue(int valueDownloaded) => bigLoadingBar.value = valueDownloaded;
}
