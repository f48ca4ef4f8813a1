/*
 * Hides the model when the stage action starts; its end does nothing.
 */
using UnityEngine;

public class DisapearGUI : StageActionGUI
{
    protected void Awake()
    {
        this.onStart = () =>
        {
            model.SetActive(false);
        };
        this.onEnd = () => { };
    }
}
