/*
 * Cycles an Image through a list of sprites, one step per button click, wrapping back to the first
 * after the last; ShowIcon jumps straight to a given index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image), typeof(Button))]
public class ChangeSpritePerClick : MonoBehaviour
{
    [SerializeField]
    private Image imageComponent;
    [SerializeField]
    private Button buttonComponent;
    [SerializeField]
    private List<Sprite> sprites = new List<Sprite>();

    private int countClick;

    private void Awake()
    {
        buttonComponent.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Callers must pass an index within 0..Count-1, because UpdateGUI indexes the list directly.
    /// </summary>
    public void ShowIcon(int index)
    {
        countClick = index;
        UpdateGUI();
    }

    public void OnClick()
    {
        countClick++;
        // Wraps to zero once the counter passes the last index, e.g. with three sprites successive
        // clicks give 1, 2, 0, 1.
        if (countClick >= sprites.Count)
        {
            countClick = 0;
        }
        UpdateGUI();
    }

    private void UpdateGUI()
    {
        imageComponent.sprite = sprites[countClick];
    }
}
