/*
 * Toggles an element between its original size and scaleFactor times that size, for a
 * RectTransform, a LayoutElement or both, remembering the originals so it can restore them.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnlargeElement : MonoBehaviour
{
    public RectTransform rect;
    private Vector2 holdSize = new Vector2(0, 0);
    public bool wasResized;
    public LayoutElement layout;
    public bool scaleOnStart;
    public float scaleFactor = 1.25f;

    float holdX;
    float holdY;

    public void Scale(bool direct)
    {
        if (direct)
        {
            // If the element is already enlarged, returning here keeps the saved originals from
            // being overwritten by the enlarged values.
            if(wasResized)
            {
                return;
            }

            if(rect != null)
            {
                holdSize = rect.sizeDelta;
                // With the default 1.25, 200×100 becomes 250×125, and Scale(false) returns it to
                // 200×100.
                rect.sizeDelta = new Vector2(rect.sizeDelta.x * scaleFactor, rect.sizeDelta.y * scaleFactor);
            }

            if(layout != null)
            {
                holdX = layout.preferredWidth;
                holdY = layout.preferredHeight;

                layout.preferredWidth *= scaleFactor;
                layout.preferredHeight *= scaleFactor;
            }

            wasResized = true;
        }
        else
        {
            // Restoring happens only after an enlargement, since the held values are set only
            // then.
            if(wasResized)
            {
                if(rect != null)
                {
                    rect.sizeDelta = holdSize;
                }

                if(layout != null)
                {
                    layout.preferredWidth = holdX;
                    layout.preferredHeight = holdY;
                }

                wasResized = false;
            }
        }
    }

    /// <summary>
    /// Parameterless forms, callable where no bool argument is supplied.
    /// </summary>
    public void Scale()
    {
        Scale(true);
    }

    public void ScaleBack()
    {
        Scale(false);
    }

    private void Start()
    {
        if(scaleOnStart)
        {
            Scale(true);
        }
    }
}
