using UnityEngine;

/// <summary>
/// Links a help page object to its page number. The tutor help also groups pages by the object's tag
/// and marks the page shown as this one.
/// </summary>
public class SchoolHelpData : MonoBehaviour
{
    [SerializeField] internal int pageNum;
    [SerializeField] internal GameObject page;
    [SerializeField] internal GameObject Thispage;
}
