/*
 * Window that shows a description text set through SetConfig.
 */
using TMPro;
using UnityEngine;

public class BlockerWindow : MonoBehaviour
{
    [SerializeField] private TMP_Text descriptionText;

    public void SetConfig(string description)
    {
        descriptionText.text = description;
    }
}
