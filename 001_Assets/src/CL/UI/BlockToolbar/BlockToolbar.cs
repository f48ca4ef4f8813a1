/*
 * Single shared toolbar that attaches to one chosen block's widget. SetNewBlock stores the block
 * and makes the expand button interactable only if the block can expand. UpdateToolbarPosition,
 * DestroyBlock and ExpandBlock then act on that stored block, so SetNewBlock must come first.
 * Positioning moves the toolbar holder into the widget's rect and picks an anchor from
 * screen-space heights. Reset returns the holder to this object, hides the window, forgets the
 * block and restores the maximized button set.
 */
using Assets.Scripts.CL;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.BlockToolbar
{
    public class BlockToolbar : MonoBehaviour
    {
        [SerializeField]
        private RectTransform middlePanelRect;

        [SerializeField]
        private RectTransform toolbarHolderRect;

        [SerializeField]
        private RectTransform toolbarWindowRect;

        [SerializeField]
        private List<GameObject> maximizedViewButtons;

        [SerializeField]
        private List<GameObject> minimizedViewButtons;

        [SerializeField]
        private Button expandButton;

        /// <summary>
        /// isInit is set to true by SetNewBlock and to false by Reset.
        /// </summary>
        private (Block block, bool isInit) currentBlock = (null, false);

        public static BlockToolbar Instance { get; private set; }

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
        }

        /// <summary>
        /// The maximized and minimized button sets are exclusive: one set is hidden before the
        /// other is shown.
        /// </summary>
        public void MaximizeToolbar()
        {
            SetStateToMinimizedView(false);
            SetStateToMaximizedView(true);
        }

        public void MinimizeToolbar()
        {
            SetStateToMaximizedView(false);
            SetStateToMinimizedView(true);
        }

        private void SetStateToMinimizedView(bool state)
        {
            foreach (var button in minimizedViewButtons)
            {
                button.SetActive(state);
            }
        }

        private void SetStateToMaximizedView(bool state)
        {
            foreach (var button in maximizedViewButtons)
            {
                button.SetActive(state);
            }
        }

        public void Reset()
        {
            // Reparenting back under this object detaches the holder from the previous block's
            // widget.
            toolbarHolderRect.SetParent(transform);
            toolbarWindowRect.gameObject.SetActive(false);
            currentBlock = (null, false);
            MaximizeToolbar();
        }

        public void TurnOnToolbar()
        {
            toolbarWindowRect.gameObject.SetActive(true);
        }

        public void TurnOffToolbar()
        {
            toolbarWindowRect.gameObject.SetActive(false);
        }

        public void SetNewBlock(Block block)
        {
            currentBlock = (block, true);
            UpdateStateOfExpandButton(block);
        }

        private void UpdateStateOfExpandButton(Block block)
        {
            expandButton.interactable = block.CanExpand;
        }

        public void UpdateToolbarPosition()
        {
            var widgetRect = currentBlock.block.WidgetRect;
            // Reparenting first makes the anchors set below relative to the widget's rect.
            toolbarHolderRect.SetParent(widgetRect);
            var (widgetMin, widgetMax, middlePanelMax) = GetMinMaxOfWidgetAndMiddlePanel(widgetRect);
            var toolbarHeight = toolbarWindowRect.rect.height;
            // Example: a widget top at y 500, a toolbar height of 40 and a middle panel lower edge
            // at 600 give 540 < 600. The toolbar is then anchored to the widget's top-left with a
            // y offset equal to its height.
            if (widgetMax + toolbarHeight < middlePanelMax)
            {
                SetToolbarToTopLeftCorner();
                toolbarHolderRect.anchoredPosition = new Vector2(toolbarHolderRect.anchoredPosition.x, toolbarHeight);
            }
            else if (widgetMin - toolbarHeight > 0)
            {
                SetToolbarToBottomLeft();
                toolbarHolderRect.anchoredPosition = new Vector2(toolbarHolderRect.anchoredPosition.x, 0);
            }
            else
            {
                // With no room either way, the toolbar is placed at the widget's top-left with
                // both coordinates zero, dropping the x value that the other branches keep.
                SetToolbarToTopLeftCorner();
                toolbarHolderRect.anchoredPosition = new Vector2(0, 0);
            }
        }

        private void SetToolbarToTopLeftCorner()
        {
            toolbarHolderRect.anchorMax = new Vector2(0, 1);
            toolbarHolderRect.anchorMin = new Vector2(0, 1);
            toolbarHolderRect.offsetMax = new Vector2(0, 0);
            toolbarHolderRect.offsetMin = new Vector2(0, 0);
        }

        private void SetToolbarToBottomLeft()
        {
            toolbarHolderRect.anchorMax = new Vector2(0, 0);
            toolbarHolderRect.anchorMin = new Vector2(0, 0);
            toolbarHolderRect.offsetMax = new Vector2(0, 0);
            toolbarHolderRect.offsetMin = new Vector2(0, 0);
        }

        private (float widgetMin, float widgetMax, float middlePanelMax) GetMinMaxOfWidgetAndMiddlePanel(
            RectTransform widgetRect)
        {
            // GetWorldCorners fills the corners in the order bottom-left, top-left, top-right,
            // bottom-right. Index 0 and index 1 therefore give the widget's bottom and top edges,
            // and the middle panel value is its bottom edge. The main camera converts each to
            // screen pixels.
            var widgetCorners = new Vector3[4];
            var middlePanelCorners = new Vector3[4];
            widgetRect.GetWorldCorners(widgetCorners);
            middlePanelRect.GetWorldCorners(middlePanelCorners);
            var camera = Camera.main;
            var widgetMin = camera.WorldToScreenPoint(widgetCorners[0]).y;
            var widgetMax = camera.WorldToScreenPoint(widgetCorners[1]).y;
            var middlePanelMax = camera.WorldToScreenPoint(middlePanelCorners[0]).y;
            return (widgetMin, widgetMax, middlePanelMax);
        }

        public void DestroyBlock()
        {
            currentBlock.block.DestroyByButton();
        }

        public void ExpandBlock()
        {
            currentBlock.block.Expand();
        }
    }
}
