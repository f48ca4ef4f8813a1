/*
 * Once, on Awake, changes the label's font size by how far the screen width exceeds a designed
 * width, multiplied by angle.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoScaleFont : MonoBehaviour
{
    public int designedForSize = 820;
    public bool wasResized = false;
    public Text label;
    public float angle = 0f;

    public float scaleFactor
    {
        get
        {
            return (float)Screen.width / designedForSize;
        }
    }

    public int deltaSize
    {
        get
        {
            return (int)((Screen.width - designedForSize) * angle);
        }
    }

    public void Resize()
    {
        if (!wasResized)
        {
            // The result is truncated toward zero: width 1640, designed 820 and angle 0.01 add 8
            // points, narrower screens shrink the font, and the default angle 0 changes nothing.
            label.fontSize += deltaSize;
            wasResized = true;
        }
    }

    private void Awake()
    {
        Resize();
    }    
}
