/*
 * The fixed end-of-page block of a cell field. In play mode it shows previous and next page
 * buttons and the current page number; in other modes it shows only an end-page label. Page
 * changes go through the current cell field on CanvasCL, and the number text is refreshed only
 * when a change succeeds. The block cannot expand and is at least 7 by 3 cells.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class EndPageBlock : Block
    {
        [SerializeField] private Button prevPageButton;
        [SerializeField] private Button nextPageButton;
        [SerializeField] private GameObject pageButtons;
        [SerializeField] private GameObject pageNumberContainer;
        
        [SerializeField] private TMP_Text endPageLabel;
        [SerializeField] private TMP_Text currentPageText;
        
        public override bool CanExpand => false;

        public const int HEIGHT = 3;

        /// <summary>
        /// Base initialisation runs first; then the button states and the page number are read from
        /// the current cell field.
        /// </summary>
        public override void Init(CellField parentCellField)
        {
            base.Init(parentCellField);
            SetupChangePageButtons();
            SetCurrentPageNumber();
        }

        protected override void SwitchUniqueObjectsByMode()
        {
            if (CanvasCL.Mode.Resolve(ModeCheck.IsPlay))
            {
                SetupChangePageButtons();
                pageButtons.SetActive(true);
                pageNumberContainer.SetActive(true);
                endPageLabel.gameObject.SetActive(false);
            }
            else
            {
                pageButtons.SetActive(false);
                pageNumberContainer.SetActive(false);
                endPageLabel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Outside play mode the buttons are hidden, so their interactable state is left untouched.
        /// </summary>
        private void SetupChangePageButtons()
        {
            if (!CanvasCL.Mode.Resolve(ModeCheck.IsPlay))
            {
                return;
            }
            
            prevPageButton.interactable = CanvasCL.Instance.CurrentCellField.ShouldShowPrevPageButton();
            nextPageButton.interactable = CanvasCL.Instance.CurrentCellField.ShouldShowNextPageButton();
        }

        public override string GetBlockType() => "endpage";

        /// <summary>
        /// TryDecreasePage reports whether the page changed. When it returns false, for example on
        /// the first page, the number text stays as it is.
        /// </summary>
        public void PrevPage()
        {
            if(CanvasCL.Instance.CurrentCellField.TryDecreasePage())
            {
                SetCurrentPageNumber();
            }
        }

        public void NextPage()
        {
            if(CanvasCL.Instance.CurrentCellField.TryIncreasePage())
            {
                SetCurrentPageNumber();
            }
        }

        private void SetCurrentPageNumber()
        {
            currentPageText.text = CanvasCL.Instance.CurrentPageNumber.ToString();
        }
        
        protected override int MinSizeX => 7;
        protected override int MinSizeY => HEIGHT;
    }
}
