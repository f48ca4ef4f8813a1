using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One quadrant of the sound task's loudness-and-pitch picker; its background marks the quadrant
/// chosen as the task's border.
/// </summary>
public class KvadrantImage : MonoBehaviour
{
    public int currentKvadrant;

    [SerializeField] private Image background;
    [SerializeField] private Sprite chosenSprite;
    [SerializeField] private Sprite defaultSprite;

    public void ChangeBackground(bool chosen)
    {
        background.sprite = chosen ? chosenSprite : defaultSprite;
    }
}
