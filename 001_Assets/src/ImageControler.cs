/*
 * Records the image's starting anchored position and size in Awake. Whenever the help player
 * resets, it restores them, together with the initial visibility and full alpha. When
 * AutoScaleImage reports a resize, the recorded baseline is replaced with the new layout. The
 * Reset handler is attached in Start, after HelpPlayer.helpPlayer has been assigned in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(AutoScaleImage))]
[RequireComponent(typeof(RectTransform))]
public class ImageControler : MonoBehaviour {

    public Vector2 initialPosition;
    public bool initialVisible;
    public Image image;
    public RectTransform rect;
    public AutoScaleImage scaler;

    public Vector2 initialSize;
    void Awake() {
        image = GetComponent<Image>();
        rect = GetComponent<RectTransform>();
        scaler = GetComponent<AutoScaleImage>();
        scaler.OnResize += Resized;
        initialPosition = rect.anchoredPosition;
        initialSize = rect.sizeDelta;
    }

    public void Reset() {
        image.enabled = initialVisible;
        rect.anchoredPosition = initialPosition;
        rect.sizeDelta = initialSize;
        var color = image.color;
        color.a = 1;
        image.color = color;
    }

    void Resized() {
        initialPosition = rect.anchoredPosition;
        initialSize = rect.sizeDelta;
    }

    void Start() {
        HelpPlayer.helpPlayer.OnPlayerReset += Reset;
    }

    
}
