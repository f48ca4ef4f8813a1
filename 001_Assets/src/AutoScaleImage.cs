/*
 * Once, on Awake, multiplies this RectTransform's size by the screen width over a designed width.
 * It can then pull the aspect ratio back toward desiredRatio and scale the anchored position the
 * same way, and finally raises OnResize.
 */
using System;
using UnityEngine;

public class AutoScaleImage : MonoBehaviour
{
    public int designedForSize = 1440;
    public Vector2 desiredRatio = new Vector2(16.0f, 9.0f);
    public float epsilon = 0.01f;

    public bool wasResized = false;
    RectTransform rect;

    public bool shiftX;
    public bool shiftY;

    public bool keepXandRatio;
    public bool keepYandRatio;

    public Action OnResize;
    
    private float scaleFactor
    {
        get
        {
            return (float)Screen.width / designedForSize;
        }
    }

    /// <summary>
    /// Applies the same screen-width factor to any vector: with a designed width of 1440 on a
    /// 720-wide screen, (100, 50) becomes (50, 25).
    /// </summary>
    public Vector2 ResizeVector(Vector2 initial)
    {
        return new Vector2(initial.x * scaleFactor, initial.y * scaleFactor);
    }

    public void Resize()
    {
        // wasResized makes this a one-shot; clearing it allows another pass, which multiplies the
        // already scaled size again.
        if (!wasResized)
        {
            rect.sizeDelta = new Vector2(rect.sizeDelta.x * scaleFactor, rect.sizeDelta.y * scaleFactor);
            
            // Подогнать соотношение сторон но чтоб не скукожить
            if (keepXandRatio && rect.sizeDelta.y != 0 && rect.sizeDelta.x != 0)
            {
                float realRatio = rect.sizeDelta.x / rect.sizeDelta.y;
                float desiredRatioF = desiredRatio.x / desiredRatio.y;

                // Only a shape wider than desired by more than epsilon is corrected, and taller
                // shapes stay as they are. For 1000×500 against 16:9 (2.0 vs 1.78), the height
                // becomes 562.5.
                if (realRatio - desiredRatioF > epsilon)
                    rect.sizeDelta = new Vector2(rect.sizeDelta.x, rect.sizeDelta.x * desiredRatio.y / desiredRatio.x);
            }
            else if (keepYandRatio && rect.sizeDelta.y != 0 && rect.sizeDelta.x != 0)
            {
                float realRatio = rect.sizeDelta.x / rect.sizeDelta.y;
                float desiredRatioF = desiredRatio.x / desiredRatio.y;

                // Same test, but here the width is recomputed from the height, so 1000×500 becomes
                // about 889×500; keepXandRatio wins when both flags are set.
                if (realRatio - desiredRatioF > epsilon)
                    rect.sizeDelta = new Vector2(rect.sizeDelta.y * desiredRatio.x / desiredRatio.y, rect.sizeDelta.y);
            }

            // Сместить в указанные стороны 
            var posX = rect.anchoredPosition.x;
            var posY = rect.anchoredPosition.y;
            
            if(shiftX)
                posX = rect.anchoredPosition.x * scaleFactor;

            if (shiftY)
                posY = rect.anchoredPosition.y * scaleFactor;

            rect.anchoredPosition = new Vector2(posX, posY);

            wasResized = true;

            OnResize?.Invoke();
        }
    }

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        Resize();
    }
}
