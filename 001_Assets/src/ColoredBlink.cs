/*
 * Flashes an image in a set color a fixed number of times and then leaves it white. Flesh and
 * UnFlesh schedule each other through Invoke, and blinked counts the colored phases.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColoredBlink : Switchable
{
    [SerializeField]
    protected Color color;

    [SerializeField] protected float fleshTime = 0.5f;
    [SerializeField] protected int numberOfBlinks = 3;

    private int blinked = 0;

    [SerializeField]
    private Image image;

    public override void Show()
    {
        gameObject.SetActive(true);
        isShown = true;
        // Resetting the counter and cancelling pending invokes restarts the sequence cleanly when
        // Show is called again mid-blink.
        blinked = 0;
        CancelInvoke();
        Invoke("Flesh", 0.1f);
    }

    public void SetActive()
    {
        hint.SetActive(true);
    }

    protected virtual void Flesh()
    {
        CancelInvoke("Flesh");

        image.color = color;
        ++blinked;

        Invoke("UnFlesh", fleshTime);
    }

    protected virtual void UnFlesh()
    {
        CancelInvoke("UnFlesh");

        Color unflashColor = new Color(1, 1, 1);
        image.color = unflashColor;
        // With numberOfBlinks 3, the third UnFlesh sees blinked 3, returns, and leaves the image
        // white.
        if (blinked >= numberOfBlinks) return;

        Invoke("Flesh", fleshTime);
    }

    public override void Hide()
    {
        base.Hide();
        CancelInvoke();
    }
}
