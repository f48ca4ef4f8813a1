using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// A slide switch between two options: the toggle on means the second option; the label of
    /// the chosen option is highlighted.
    /// </summary>
    public class SlideToggleTwoOptions : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private Graphic firstOptionLabel;
        [SerializeField] private Graphic secondOptionLabel;
        [SerializeField] private Color chosenColor = Color.black;
        [SerializeField] private Color otherColor = Color.gray;

        private void Awake()
        {
            toggle.onValueChanged.AddListener(Switch);
        }

        private void Switch(bool isSecond)
        {
            ShowChosen(isSecond);
        }

        private void ShowChosen(bool isSecond)
        {
            firstOptionLabel.color = isSecond ? otherColor : chosenColor;
            secondOptionLabel.color = isSecond ? chosenColor : otherColor;
        }
    }
}
