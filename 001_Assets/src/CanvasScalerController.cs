/*
 * On Start, makes the CanvasScaler match height on screens wider than 1.75:1 and match width
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerController : MonoBehaviour
{
    private CanvasScaler thisCanvasScaler;

    private const float TWO_TO_ONE = 1.75f;

    private void Awake()
    {
        thisCanvasScaler = GetComponent<CanvasScaler>();
    }

    private void Start()
    {
        CorrectScale();
    }

    private void CorrectScale()
    {
        if (thisCanvasScaler != null)
        {
            // 1920x1080 gives about 1.78, so height is matched; 1600x1200 gives 1.33, so width is
            // matched.
            thisCanvasScaler.matchWidthOrHeight = (float)Screen.width / Screen.height > TWO_TO_ONE ? 1f : 0f;
        }
    }
}
