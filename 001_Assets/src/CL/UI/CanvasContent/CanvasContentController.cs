/*
 * Builds and switches the canvas table of contents. In edit mode, UpdateView groups the cell
 * field's added blocks into folders for the full content view. In play mode, it lists one entry
 * per page for the pages-only view. It also opens and closes the content holder, keeping the arrow
 * button state and the width of the background rect in step. A single static Instance is set in
 * Awake. The views are initialised only when that assignment succeeds.
 */
using Assets.Scripts.CL;
using CL.UI.UIMechanics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CL.UI.CanvasContent
{
    public class CanvasContentController : MonoBehaviour
    {
        [SerializeField] private GameObject contentViewHolder;
        [SerializeField] private TransformPaginator paginator;
        [SerializeField] private TransformPaginator paginatorForPages;
        [SerializeField] private ContentView contentView;
        [SerializeField] private ContentOnlyPagesView contentOnlyPagesView;
        [SerializeField] private ButtonWithExtendedGUIUpdate arrowButton;
        [SerializeField] private RectTransform editModeContentViewFence;
        [SerializeField] private RectTransform contentBackgroundImageRect;

        private const string EVENT_LOCATION = "CanvasContentController";

        public static CanvasContentController Instance { get; private set; }

        private void Awake()
        {
            // Views are initialised and the arrow is disabled only for the instance that becomes
            // the singleton. A rejected duplicate does nothing more here.
            if(SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance))
            {
                InitViews();
                arrowButton.SetInteractivityState(false);
            }
        }

        private void InitViews()
        {
            contentView.Init();
            contentOnlyPagesView.Init();
        }

        public void UpdateStateOfContentHolder()
        {
            // Toggles the holder: the target state is the inverse of whether the holder is active
            // now.
            var desiredState = !contentViewHolder.activeSelf;
            SetStateOfContentHolderAndButtonOpener(desiredState);
        }

        public void SetStateOfContentHolderAndButtonOpener(bool state)
        {
            // The event is logged on every call, even when the requested state equals the current
            // one.
            SendEvent(UserEventType.EventType.ChangeContentControllerState, $"Change content controller state to {state}");

            if (state)
            {
                // When the holder opens, the background is stretched to the right edge of its
                // parent. A zero offsetMax makes its right edge sit exactly on the anchor.
                contentBackgroundImageRect.anchorMax = new Vector2(1, contentBackgroundImageRect.anchorMax.y);
                contentBackgroundImageRect.offsetMax = Vector2.zero;

                paginator.SetFirstPage();
                paginatorForPages.SetFirstPage();
            }
            else
            {
                // When the holder closes, the background's right anchor is pulled back to the left
                // anchor of the edit-mode fence. The background then stops where the fence begins.
                contentBackgroundImageRect.anchorMax = new Vector2(editModeContentViewFence.anchorMin.x, contentBackgroundImageRect.anchorMax.y);
                contentBackgroundImageRect.offsetMax = Vector2.zero;
            }

            arrowButton.SetStateToButton(state);
            contentViewHolder.SetActive(state);
        }

        public void TurnOffContentView()
        {
            contentViewHolder.SetActive(false);
        }

        public void UpdateView()
        {
            // Each mode shows one paginator and hides the other, and clears the opposite view's
            // GUIs. If neither mode check passes, nothing changes.
            if (CanvasCL.Mode.Resolve(ModeCheck.IsEdit))
            {
                paginator.gameObject.SetActive(true);
                paginatorForPages.gameObject.SetActive(false);
                contentOnlyPagesView.TurnOffAllGUIs();
                SetFullView();
                return;
            }

            if (CanvasCL.Mode.Resolve(ModeCheck.IsPlay))
            {
                paginator.gameObject.SetActive(false);
                paginatorForPages.gameObject.SetActive(true);
                contentView.TurnOffAllGUIs();
                SetOnlyPagesView();
            }
        }

        private void SetFullView()
        {
            var addedBlocks = CanvasCL.Instance.CurrentCellField.GetAddedBlocks();

            // The arrow can open the holder only when there is at least one added block. With
            // none, it is disabled and the holder is forced closed.
            if (addedBlocks.Count > 0)
            {
                arrowButton.SetInteractivityState(true);
            }
            else
            {
                arrowButton.SetInteractivityState(false);
                SetStateOfContentHolderAndButtonOpener(false);
            }

            var orderedContentData = GetOrderedContentData(addedBlocks);
            // An empty block list still gets assigned, so the view is emptied rather than left
            // showing stale folders.
            contentView.DataElements = orderedContentData;
        }

        private List<BlockOnContentData> GetOrderedContentData(List<Block> addedBlocks)
        {
            // Blocks are walked in ascending Location order. Each "endpage" block closes the group
            // of non-endpage blocks collected before it.
            var orderedByLocationList = addedBlocks.OrderBy(block => block.Location);
            var contentDataList = new List<BlockOnContentData>();
            var blocksForSubFolder = new List<Block>();

            foreach (var block in orderedByLocationList)
            {
                // Worked example with ordered blocks A, B, end1, end2, C. A and B are collected.
                // end1 emits (A, [A, B]). end2 finds an empty group and emits (end2, []). After
                // the loop, C emits (C, [C]), giving three entries.
                if (block.GetBlockType() == "endpage")
                {
                    if(blocksForSubFolder.Count > 0)
                    {
                        // The first block of the group becomes the folder header. The endpage
                        // block that closed the group is not added to any entry.
                        contentDataList.Add(new BlockOnContentData(blocksForSubFolder[0], blocksForSubFolder));
                        // A fresh list is needed because the emitted entry keeps a reference to
                        // the old one.
                        blocksForSubFolder = new List<Block>();
                    }
                    else
                    {
                        // An endpage with no preceding blocks becomes its own entry with an empty
                        // group.
                        contentDataList.Add(new BlockOnContentData(block, new List<Block>()));
                    }
                }
                else
                {
                    blocksForSubFolder.Add(block);
                }
            }

            // Blocks after the last endpage still form a trailing folder.
            if (blocksForSubFolder.Count > 0)
            {
                contentDataList.Add(new BlockOnContentData(blocksForSubFolder[0], blocksForSubFolder));
            }

            return contentDataList;
        }

        private void SetOnlyPagesView()
        {
            var pagesCount = CanvasCL.Instance.CurrentCellField.GetPagesCount();
            var pagesData = new List<PageOnContentData>();

            // With zero pages there is still one entry, page 0, so the view is never empty. A
            // count of 3 gives pages 0, 1 and 2, and a negative count gives an empty list.
            if (pagesCount == 0)
            {
                pagesData.Add(new PageOnContentData(0));
            }
            else
            {
                for (var i = 0; i < pagesCount; i++)
                {
                    pagesData.Add(new PageOnContentData(i));
                }
            }

            contentOnlyPagesView.DataElements = pagesData;
        }

        private void SendEvent(UserEventType.EventType eventType,  string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
    }
}
