/*
 * Base for card buttons. Awake hooks the serialized Button's click to ClickSensorCard, which each
 * subclass implements, and TagName exposes a string set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public abstract class CardButtonBase : MonoBehaviour
    {
        [SerializeField] protected Button sensorButton;
        [SerializeField] private string tagName;

        public string TagName => tagName;

        /// <summary>
        /// A subclass that overrides Awake must call this base Awake, or the click hook is not
        /// added.
        /// </summary>
        protected virtual void Awake()
        {
            sensorButton.onClick
                .AddListener(ClickSensorCard);
        }

        public abstract void ClickSensorCard();
    }
}
