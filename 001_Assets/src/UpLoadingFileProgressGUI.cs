/*
 * Upload progress bar that scales a loaded amount into 0..1 against the total given to
 * StartLoading.
 */
using System;

public class UpLoadingFileProgressGUI : LoadingGUI
{
    public override void StartLoading(long loadingCount, string loadingObjName)
    {
        // Stores the reciprocal; for example, a total of 400 and a load of 100 give 0.25, shown as
        // 25 %.
        this.loadingCount = 1f / loadingCount;
        this.loadingObjName = loadingObjName;

        bigLoadingBar.value = 0;
        bigLoadingBar.gameObject.SetActive(true);
        progressInfo.text = "";
    }

    public virtual void SetLoadingInfo(float load)
    {
        bigLoadingBar.value = load * loadingCount;
        progressInfo.text = LanguageControl.languagecontrol.GetbyIndex(LOADING) + " \"" + loadingObjName + "\" : " + Math.Truncate(bigLoadingBar.value * 100) + " %";
    }    
}
