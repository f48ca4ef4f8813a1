using UnityEngine;

/// <summary>
/// A small local-only setting stored as one string of the settings file after the game settings
/// (never sent to the server). On start it registers with SettingsController and reads its string
/// back; Init saves the settings file with its current value.
/// </summary>
public abstract class OnlyHddSavable : MonoBehaviour
{
    private bool linked;

    public abstract string SavableObject { get; }

    /// <summary>
    /// Reads the value back from SettingsController.OnlyHddObjectsAfterParse.
    /// </summary>
    public abstract void ParseSavableObject();

    protected virtual void Start()
    {
        Link();
        ParseSavableObject();
    }

    protected void Init()
    {
        Link();
        SettingsController.Instance.Save();
    }

    private void Link()
    {
        if (!linked)
        {
            SettingsController.Instance.LinkToOnlyHddSave(this);
            linked = true;
        }
    }
}
