/*
 * Base behaviour for sensor list windows: Awake wires the exit button to hide the content object,
 * and subclasses can reparent onto the tools canvas and log user events through EventProcessor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Base class for lists of sensors on @toolbar! Uses @MainParentHolder to set parent of window.
    /// </summary>
    public abstract class SensorsListWindow : MonoBehaviour
    {
        [SerializeField]
        protected GameObject content;
        [SerializeField]
        protected RectTransform ownRect;
        [SerializeField]
        private Button exitButton;

        protected virtual void Awake()
        {
            // Clearing first drops any listeners assigned elsewhere, such as in the Inspector, so
            // a click runs Exit once.
            exitButton.onClick.RemoveAllListeners();
            exitButton.onClick.AddListener(Exit);
        }
        protected void Exit()
        {
            // Only the content child is hidden; this component's own GameObject stays active.
            content.SetActive(false);
        }

        protected void SetCanvasForToolsAsParent()
        {
            transform.SetParent(MainParentHolder.Instance.GetCanvasForToolsTransform());
            // Zero offsets make the rect's edges match its anchors under the new parent.
            ownRect.offsetMax = Vector2.zero;
            ownRect.offsetMin = Vector2.zero;
        }

        protected void SendEvent(UserEventType.EventType eventType, string location, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, location, new EventDetails(details));
        }
    }
}
