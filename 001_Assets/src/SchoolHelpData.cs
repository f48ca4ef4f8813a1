using UnityEngine;

/// <summary>
/// Links a help page object to its page number.
/// </summary>
public class SchoolHelpData : MonoBehaviour
{
    [SerializeField] internal int pageNum;
    [SerializeField] internal GameObject page;
}
