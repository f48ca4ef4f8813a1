/*
 * Treats each child of the content transform as a page and keeps one visible at a time.
 * PageForward and PageBack step without wrapping, and the back and forward buttons are enabled
 * only where a neighbouring page exists. SetFirstPage should run first, since only it hides every
 * page; the step methods hide just the page at the current index.
 */
using UnityEngine;
using Assets.Scripts.CL;

namespace CL.UI.UIMechanics
{
    public class TransformPaginator : MonoBehaviour
    {
        private const int FIRST_PAGE_INDEX = 0;

        [SerializeField] protected Transform content;

        [SerializeField] protected ButtonWithExtendedGUIUpdate backButton;
        [SerializeField] protected ButtonWithExtendedGUIUpdate forwardButton;

        private int currentPage;

        public void SetFirstPage()
        {
            TurnOffAllPages();
            currentPage = 0;
            TryTurnOnPageByIndex(currentPage);
            CheckIndexAndUpdateButtonsStates();
        }

        private void TurnOffAllPages()
        {
            foreach (Transform child in content)
                child.gameObject.SetActive(false);
        }

        public void PageForward()
        {
            // Stepping past the last or first page does nothing, leaving the index and buttons
            // unchanged.
            if (currentPage + 1 < content.childCount)
            {
                TryTurnOffPageByIndex(currentPage);
                currentPage += 1;
                TryTurnOnPageByIndex(currentPage);
                CheckIndexAndUpdateButtonsStates();
            }
        }

        public void PageBack()
        {
            if (currentPage - 1 >= 0)
            {
                TryTurnOffPageByIndex(currentPage);
                currentPage -= 1;
                TryTurnOnPageByIndex(currentPage);
                CheckIndexAndUpdateButtonsStates();
            }
        }

        private void CheckIndexAndUpdateButtonsStates()
        {
            // Both buttons are disabled when there are no pages. With three pages, page 0 disables
            // back and page 2 disables forward.
            var noButtonBack = content.childCount == 0 || currentPage == 0;
            var noButtonForward = content.childCount == 0 || currentPage == content.childCount - 1;

            backButton.SetStateToButton(!noButtonBack);
            forwardButton.SetStateToButton(!noButtonForward);
        }

        /// <summary>
        /// Out-of-range indexes are ignored and return false, so SetFirstPage on an empty content
        /// shows nothing.
        /// </summary>
        private bool TryTurnOnPageByIndex(int index)
        {
            if (index >= 0 && index < content.childCount)
            {
                content.GetChild(index).gameObject.SetActive(true);
                return true;
            }

            return false;
        }

        private bool TryTurnOffPageByIndex(int index)
        {
            if (index >= 0 && index < content.childCount)
            {
                content.GetChild(index).gameObject.SetActive(false);
                return true;
            }

            return false;
        }
    }
}
