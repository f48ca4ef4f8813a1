using UnityEngine;

/// <summary>
/// Page mark of MenuScroll: stands for a scroll position (value, 0 to 1) and shows whether that
/// page is the current one.
/// </summary>
public class PageButton : MonoBehaviour
{
    public float value;

    [SerializeField] private GameObject checkedMark;

    private bool _isChecked;

    public bool isChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            checkedMark.SetActive(value);
        }
    }
}
