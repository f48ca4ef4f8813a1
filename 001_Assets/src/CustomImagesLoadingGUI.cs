/*
 * Loading bar for custom images that counts whole items and shows a truncated percent label.
 */
using System;
using UnityEngine;

public class CustomImagesLoadingGUI : LoadingGUI
{
    public override void StartLoading(long loadingCount, string loadingObjName)
    {
        this.loadingCount = loadingCount;
        this.loadingObjName = loadingObjName;

        bigLoadingBar.wholeNumbers = true;
        bigLoadingBar.maxValue = loadingCount;
        bigLoadingBar.value = 0;
        bigLoadingBar.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// load is the number of items still left: the bar value is total minus load. For example, 40
    /// total with 10 left gives value 30, shown as 75 %.
    /// </summary>
    public void SetLoadingInfo(int load)
    {
        bigLoadingBar.value = loadingCount - load;
        progressInfo.text = LanguageControl.languagecontrol.GetbyIndex(LOADING) + " "
                                                                                + loadingObjName + ": "
                                                                                + Math.Truncate(bigLoadingBar.value/loadingCount * 100) + " %";
    }
}
