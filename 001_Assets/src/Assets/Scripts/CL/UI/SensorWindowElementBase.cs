/*
 * Defines window elements that each carry an editor-set tag name and react to a label: the image
 * variant ignores the label, while the name variant writes it into its text field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public abstract class SensorWindowElementBase : MonoBehaviour
    {
        [SerializeField] private string tagName;
        public abstract void InitializeWindowElement(string label);

        public string TagName => tagName;
    }

    public class SensorWindowElementImage : SensorWindowElementBase
    {
        [SerializeField] protected Image image;

        public override void InitializeWindowElement(string label)
        {
        }
    }

    public class SensorWindowElementName : SensorWindowElementBase
    {
        [SerializeField] protected TextMeshProUGUI text;

        public override void InitializeWindowElement(string label)
        {
            text.text = label;
        }
    }
}
