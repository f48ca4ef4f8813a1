/*
 * On start, re-anchors the screenshot and sounds buttons to the cards button and stacks them along
 * y from it at their original spacing.
 */
using UnityEngine;

public class SoundButtonsMover : MonoBehaviour
{
    [SerializeField] private RectTransform cardsButton;
    [SerializeField] private RectTransform screenShotButton;
    [SerializeField] private RectTransform soundsButton;

    private void Start()
    {
        // Read before the anchors change, because anchoredPosition depends on the anchors. For
        // example, sounds at y -100 and screenshot at -200 give 100, which places them at offsets
        // 100 and 200 from the cards button.
        float distance = soundsButton.anchoredPosition.y - screenShotButton.anchoredPosition.y;

        screenShotButton.anchorMin = cardsButton.anchorMin;
        screenShotButton.anchorMax = cardsButton.anchorMax;

        soundsButton.anchorMin = cardsButton.anchorMin;
        soundsButton.anchorMax = cardsButton.anchorMax;

        screenShotButton.anchoredPosition = cardsButton.anchoredPosition + new Vector2(0, distance);
        soundsButton.anchoredPosition = cardsButton.anchoredPosition + new Vector2(0, distance * 2);
    }
}
