/*
 * Scrolls a ScrollRect each frame while the mouse is near the bottom or top of a rect, and moves
 * faster the closer the mouse is to the edge. At the bottom end it asks for another row so the
 * content can grow. Sizes and the canvas scale are cached on enable. Init supplies a callback that
 * is told each scroll's pixel amount and a callback that adds a row. ResetContentHeight refreshes
 * the cached content height after outside changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Scripts.CL.UI
{
    public class AutoScroller : MonoBehaviour
    {
        [SerializeField] private RectTransform rect;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private RectTransform contentRect;
        [SerializeField] private Canvas canvas;

        /// <summary>
        /// Speeds are fractions of the normalized scroll position per frame, so 0.01 covers 1% of
        /// the scroll range.
        /// </summary>
        private const float AUTO_SCROLL_SPEED         = 0.005f;
        private const float AUTO_SCROLL_HIGH_SPEED    = 0.01f;
        /// <summary>
        /// Caps a single frame's move at 30 pixels, however long the content is.
        /// </summary>
        private const float MAX_VERTICAL_SPEED_PIXELS = 30f;

        /// <summary>
        /// Bands are fractions of the rect height measured from the screen bottom: under 0.05 is
        /// fast, 0.05 to 0.1 is slow, over 0.9 is slow and over 0.95 is fast.
        /// </summary>
        private const float LOWER_BORDER_FAST = 0.05f;
        private const float LOWER_BORDER_SLOW = 0.1f;

        private const float UPPER_BORDER_SLOW = 0.9f;
        private const float UPPER_BORDER_FAST = 0.95f;

        /// <summary>
        /// The empty defaults let Update run before Init is called.
        /// </summary>
        private Action<Vector2, float> onScrolled   = (a, b) => { };
        private Action                 addRowOnCanvas = () => { };

        private float currentCanvasHeight;
        private float currentContentHeight;
        private float canvasScaleFactor;


        private void OnEnable()
        {
            currentCanvasHeight  = rect.rect.height;
            currentContentHeight = contentRect.rect.height;
            canvasScaleFactor    = canvas.scaleFactor;
        }

        private void Update()
        {
            TryScrollCanvas();
        }

        public void Init(Action<Vector2, float> onScrolled, Action addRowOnCanvas)
        {
            this.onScrolled    = onScrolled;
            this.addRowOnCanvas = addRowOnCanvas;
        }

        public void ResetContentHeight() => currentContentHeight = contentRect.rect.height;

        private bool TryScrollCanvas()
        {
            var mouseYPosition   = Input.mousePosition.y;
            var currentScrollPos = scrollRect.verticalNormalizedPosition;

            // Mouse y is in screen pixels from the bottom. With a 1000-pixel rect, a cursor at
            // y=40 gives 0.04 and falls in the fast lower band.
            var mousePosNormalized = mouseYPosition / currentCanvasHeight;

            if (mousePosNormalized < LOWER_BORDER_FAST)
            {
                // The row is tried before the scroll check, so at position 0 the content can still
                // grow even though nothing scrolls this frame.
                TryEnlargeCanvas(currentScrollPos);

                if (currentScrollPos > 0f)
                {
                    // Min keeps the step from passing 0. At position 0.003 the fast step becomes
                    // -0.003 instead of -0.01.
                    Scroll(-Mathf.Min(AUTO_SCROLL_HIGH_SPEED, scrollRect.verticalNormalizedPosition));
                    return true;
                }

                return false;
            }

            if (mousePosNormalized < LOWER_BORDER_SLOW)
            {
                TryEnlargeCanvas(currentScrollPos);

                if (currentScrollPos > 0f)
                {
                    Scroll(-Mathf.Min(AUTO_SCROLL_SPEED, scrollRect.verticalNormalizedPosition));
                    return true;
                }

                return false;
            }

            // Scrolling upward happens only while the vertical scrollbar object is active.
            if (mousePosNormalized > UPPER_BORDER_FAST && scrollRect.verticalScrollbar.IsActive())
            {
                if (currentScrollPos < 1f)
                {
                    Scroll(Mathf.Min(1f - currentScrollPos, AUTO_SCROLL_HIGH_SPEED));
                    return true;
                }

                return false;
            }

            if (mousePosNormalized > UPPER_BORDER_SLOW && scrollRect.verticalScrollbar.IsActive())
            {
                if (currentScrollPos < 1f)
                {
                    Scroll(Mathf.Min(1f - currentScrollPos, AUTO_SCROLL_SPEED));
                    return true;
                }

                return false;
            }

            return false;
        }

        private void TryEnlargeCanvas(float scrollPosition)
        {
            // A position under 0.001 counts as the bottom. The height is re-read after the row is
            // added, so later Scroll calls use the larger range.
            if (scrollPosition < 0.001f)
            {
                addRowOnCanvas.Invoke();
                currentContentHeight = contentRect.rect.height;
            }
        }

        private void Scroll(float normalizedDelta)
        {
            // Gives the scrollable range in pixels. With content 3000, rect 1000 and scale 2 the
            // range is 1000, so a 0.01 step is 10 pixels.
            var scrollableHeight       = (currentContentHeight - currentCanvasHeight) / canvasScaleFactor;
            var amountInscrolledPixels = normalizedDelta * scrollableHeight;

            // With the same numbers a 0.05 step would be 50 pixels. It is cut to 30/1000 = 0.03,
            // and its sign is kept.
            if (Mathf.Abs(amountInscrolledPixels) > MAX_VERTICAL_SPEED_PIXELS)
            {
                var sign = normalizedDelta < 0 ? -1 : 1;
                normalizedDelta = (MAX_VERTICAL_SPEED_PIXELS / scrollableHeight) * sign;
                amountInscrolledPixels = normalizedDelta * scrollableHeight;
            }

            scrollRect.verticalNormalizedPosition += normalizedDelta;

            // Listeners get the mouse position and the signed pixel amount that was actually
            // applied.
            onScrolled.Invoke(Input.mousePosition, amountInscrolledPixels);
        }
    }
}
