/*
 * Asset holding a title and a body text, created from the Game/Text Configs menu and edited in the
 * inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Information ", menuName = "Game/Text Configs", order = 51)]
public class InformationWindowTextConfig : ScriptableObject
{
    [field: SerializeField]
    public string Title { get; private set; }
    [field: SerializeField]
    public string Text { get; private set; }
}
