/*
 * Generic widget view that shows or hides its game object and connects a block entity to its
 * destroy and expand buttons. Init first moves the button holder under the placement returned by
 * ToolsTabController and stretches it to fill that parent. It then hands both buttons to the
 * entity. Because the holder is reparented, it is no longer destroyed along with this object, so
 * OnDestroy destroys it explicitly.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class BaseWidgetView<T> : MonoBehaviour, IEntityView<T> where T: Block
    {
        [SerializeField] private Button destroyButton;
        [SerializeField] private Button expandButton;
        [SerializeField] private RectTransform baseButtonHolderRect;

        public void InitAndActivateView(T entity)
        {
            Init(entity);
            ActivateView();
        }

        public void ActivateView()
        {
            gameObject.SetActive(true);
        }

        public void DeactivateView()
        {
            gameObject.SetActive(false);
        }

        public virtual void Init(T entity)
        {
            SetExpandAndDestroyButtonsAtTheCornerOfView();
            entity.InitDestroyAndExpandButton(destroyButton, expandButton);
        }

        private void SetExpandAndDestroyButtonsAtTheCornerOfView()
        {
            var ignoreParent = ToolsTabController.Instance.GetDefaultToolsPlacement();
            baseButtonHolderRect.SetParent(ignoreParent);
            // Full-stretch anchors combined with zero offsets make the holder cover the new
            // parent's rect exactly.
            baseButtonHolderRect.anchorMin = new Vector2(0f, 0f);
            baseButtonHolderRect.anchorMax = new Vector2(1f, 1f);
            baseButtonHolderRect.offsetMax = new Vector2(0f, 0f);
            baseButtonHolderRect.offsetMin = new Vector2(0f, 0f);
        }

        /// <summary>
        /// Wraps the details string in EventDetails and queues it on the EventProcessor singleton
        /// together with the type and location.
        /// </summary>
        protected void SendEvent(UserEventType.EventType eventType, string location, string details)
        {
            EventProcessor.Instance.AddEvent(
                eventType,
                location,
                new EventDetails(details)
            );
        }

        protected virtual void OnDestroy()
        {
            Destroy(baseButtonHolderRect.gameObject);
        }
    }
}
