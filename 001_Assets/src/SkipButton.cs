/*
 * Hold-to-skip button: while pressed, the slider fills at one unit per second, and once full it
 * skips the current speech through QuestController and hides its visuals; when released, the fill
 * drains back. The first instance to wake becomes the static skipButton and any later one destroys
 * its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SkipButton : MonoBehaviour {
    [SerializeField] private Image slider;
    [SerializeField] private Image bar;
    [SerializeField] private GameObject text;

    public static SkipButton skipButton { get; private set; }

    private bool pointerDown;

    private void Awake() {
        if (skipButton == null) {
            skipButton = this;
            return;
        }

        Destroy(gameObject);
    }

    public void ActivateSkipButton(bool state) {
        bar.enabled = state;
        slider.enabled = state;
        slider.fillAmount = 0;
        text.SetActive(state);
    }

    public void PointerUp(BaseEventData input) {
        pointerDown = false;
    }

    public void PointerDown(BaseEventData input) {
        pointerDown = true;
    }

    public void PointerEnter(BaseEventData input) {
        bar.color = new Color(0.9f, 0.9f, 0.9f, 1);
    }

    public void PointerExit(BaseEventData input) {
        bar.color = Color.white;
    }

    private void Update() {
        if (pointerDown) {
            if (slider.fillAmount < 1) {
                // A full fill takes about one second of holding.
                slider.fillAmount += 1.0f * Time.deltaTime;
            }
            else {
                QuestController.Instance.SkipCurrentSay();
                slider.fillAmount = 0;
                ActivateSkipButton(false);
            }
        }
        else {
            // At or below 0.1 the fill snaps to zero instead of draining further, e.g. 0.08
            // becomes 0.
            if (slider.fillAmount > 0.1f) {
                slider.fillAmount -= 1.0f * Time.deltaTime;
            }
            else {
                slider.fillAmount = 0;
            }
        }
    }
}
