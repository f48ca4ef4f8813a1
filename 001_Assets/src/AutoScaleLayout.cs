/*
 * Once, on Awake, scales the LayoutElement's preferred width and height by the screen width over a
 * designed width; a 1642-wide screen against 821 doubles both.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoScaleLayout : MonoBehaviour
{
    public int designedForSize = 821;
    public bool wasResized = false;
    LayoutElement layout;

    private float scaleFactor
    {
        get
        {
            return (float)Screen.width / designedForSize;
        }
    }

    public void Resize()
    {
        if (wasResized) return;

        layout.preferredWidth *= scaleFactor;
        layout.preferredHeight *= scaleFactor;

        wasResized = true;
    }

    private void Awake()
    {
        layout = GetComponent<LayoutElement>();
        Resize();
    }
}
