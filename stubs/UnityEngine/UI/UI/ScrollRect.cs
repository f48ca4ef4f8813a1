// Stand-in for the Unity engine's UI: ScrollRect; the normalized positions are plain geometry of the content's offset inside the viewport (content pinned top-left at offset zero).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set
            {
                m_VerticalScrollbar?.onValueChanged.RemoveListener(SetVerticalFromScrollbar);
                m_VerticalScrollbar = value;
                if (isActiveAndEnabled) m_VerticalScrollbar?.onValueChanged.AddListener(SetVerticalFromScrollbar);
            }
        }

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        /// <summary>0 at the left edge of the content, 1 at its right edge.</summary>
        public float horizontalNormalizedPosition
        {
            get
            {
                float hidden = HiddenSize(0);
                // Unity does not clamp this value, and when the content is no larger than the view
                // it returns 1 or 0 depending on which edge sticks out; this stub clamps and
                // returns 0.
                return hidden > 0f ? Mathf.Clamp01(-m_Content.anchoredPosition.x / hidden) : 0f;
            }
            set => SetNormalizedPosition(value, 0);
        }

        /// <summary>0 at the bottom of the content, 1 at its top.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = HiddenSize(1);
                return hidden > 0f ? Mathf.Clamp01(1f - m_Content.anchoredPosition.y / hidden) : 0f;
            }
            set => SetNormalizedPosition(value, 1);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_HorizontalScrollbar?.onValueChanged.AddListener(SetHorizontalFromScrollbar);
            m_VerticalScrollbar?.onValueChanged.AddListener(SetVerticalFromScrollbar);
        }

        protected override void OnDisable()
        {
            m_HorizontalScrollbar?.onValueChanged.RemoveListener(SetHorizontalFromScrollbar);
            m_VerticalScrollbar?.onValueChanged.RemoveListener(SetVerticalFromScrollbar);
            base.OnDisable();
        }

        private void SetHorizontalFromScrollbar(float value) => SetNormalizedPosition(value, 0);

        private void SetVerticalFromScrollbar(float value) => SetNormalizedPosition(value, 1);

        private float HiddenSize(int axis)
        {
            if (m_Content == null)
            {
                return 0f;
            }
            return m_Content.rect.size[axis] - ViewRect.rect.size[axis];
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }

            // Unity leaves the value unclamped, so it allows positions past 0 or 1.
            value = Mathf.Clamp01(value);
            float hidden = Mathf.Max(0f, HiddenSize(axis));
            Vector2 position = m_Content.anchoredPosition;
            float newOffset = axis == 0 ? -value * hidden : (1f - value) * hidden;
            if (Mathf.Approximately(position[axis], newOffset))
            {
                return;
            }

            position[axis] = newOffset;
            m_Content.anchoredPosition = position;
            (axis == 0 ? m_HorizontalScrollbar : m_VerticalScrollbar)?.SetValueWithoutNotify(value);
            // Unity raises onValueChanged from LateUpdate after the content has moved; this stub
            // raises it at once, inside the setter.
            m_OnValueChanged.Invoke(new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition));
        }
    }
}
