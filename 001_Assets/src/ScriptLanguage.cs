using UnityEngine;

/// <summary>
/// Holds and manages user script language setup
/// </summary>
public class ScriptLanguage : Class
{
    public static ScriptLanguage Instance { get; private set; }
    private void Awake()
    {
        // The last instance to wake becomes the shared instance.
        Instance = this;
    }
    public override string LabelId => "code_label_language";
}
