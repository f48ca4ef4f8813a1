/*
 * Shows a paged grid of deck selectors of type T. When data is assigned, it works out how many
 * cells fit in the viewport and splits the string items into chunks keyed by page number. It then
 * shows one chunk at a time on the pooled selectors. The call order in the setter matters:
 * ConfigureGrid sets the chunk size that SetPages uses, and SetPages ends with SetUp(0), which
 * fills CurrentViewDecks before ShowBrowsingButtons reads it. Next and previous wrap around over
 * the page keys.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BaseCardsAppDeckListView<T> : ListView where T : DeckSelector
    {
        #region DataBinded
        public override List<object> DataElements
        {
            get { return _dataElements; }
            set
            {
                _dataElements = value;
                // A new dictionary is needed because SetPages adds keys with Add, which would
                // throw on keys left over from earlier data.
                decksByPages = new Dictionary<int, List<string>>();
                ConfigureGrid();
                SetPages();
                CountCurrentNumPages();
                ShowBrowsingButtons();
            }
        }
#endregion
        
        [SerializeField]
        protected GameObject viewPort;
        [SerializeField]
        protected GridLayoutGroup group;
        [SerializeField]
        protected PagesController pagesController;

        protected Dictionary<int, List<string>> decksByPages;

        /// <summary>
        /// Rounds up to count a partial page as well. For example, 13 decks with 6 cells gives
        /// ceil(2.17) = 3 pages.
        /// </summary>
        protected int TotalPages => Mathf.CeilToInt((float)_dataElements.Count / ViewElementsCount);
        public List<T> CurrentViewDecks { get; protected set; }
        public Dictionary<int, List<string>> DecksByPages => decksByPages;
        public int CurrentPage => currentPage;
        
        private static string ObjectToCardsAppDeckSelector(object obj)
        {
            // The as cast turns any item that is not a string into null.
            return obj as string;
        }

        protected virtual void SetPages()
        {
            // For example, 13 items with 6 cells gives 2 full pages (keys 0 and 1) and a remainder
            // of 1, which goes on key 2.
            var decksCountReadyBlocks = _dataElements.Count / ViewElementsCount;
            var decksCountNotReadyBlocks = _dataElements.Count % ViewElementsCount;
            
            for (int i = 0; i < decksCountReadyBlocks; i++)
            {
                
                decksByPages.Add(i,
                    _dataElements.GetRange(i * ViewElementsCount, ViewElementsCount)
                        .ConvertAll((new System.Converter<object, string>(ObjectToCardsAppDeckSelector))));
            }

            if (decksCountNotReadyBlocks > 0)
            {
                // The start index Count - remainder works out to 12 for the example above. When
                // there are no full pages it is 0.
                decksByPages.Add(decksCountReadyBlocks,
                    _dataElements.GetRange((decksCountReadyBlocks > 0 ? _dataElements.Count - decksCountNotReadyBlocks : 0), decksCountNotReadyBlocks)
                        .ConvertAll((new System.Converter<object, string>(ObjectToCardsAppDeckSelector))));
            }
            
            SetUp();
        }

        protected void ConfigureGrid()
        {
            var viewPortRect = (RectTransform)viewPort.transform;
            var padding = group.padding;
            // One spacing is added back because every cell width below includes a trailing
            // spacing. For example, a 700 wide viewport with 20 padding on each side, 10 spacing
            // and 100 wide cells gives 670 / 110, which is 6 columns.
            var windowSize = viewPortRect.rect.size.x - padding.left - padding.right + group.spacing.x;

            var oneElementWidth = group.cellSize.x + group.spacing.x;

            var needColumn = (int) (windowSize / oneElementWidth);

            // The column count is multiplied by the grid's constraintCount to give the page size.
            ViewElementsCount = needColumn * group.constraintCount;
        }

        protected override void SetUp(int num = 0)
        {
            // Every selector is hidden first, so slots left over from a fuller page do not stay
            // visible. Cast throws if a view element is not a T.
            var fakeDecks = viewElements.Cast<T>().ToList();

            foreach (var fakeDeck in fakeDecks)
            {
                fakeDeck.gameObject.SetActive(false);
            }

            // num must be an existing page key. Empty data adds no keys, so even SetUp(0) has
            // nothing to look up.
            for (int i = 0; i < decksByPages[num].Count; i++)
            {
                fakeDecks[i].gameObject.SetActive(true);
                fakeDecks[i].SetData(decksByPages[num][i]);
            }

            CurrentViewDecks = fakeDecks.GetRange(0, decksByPages[num].Count);

            currentPage = num;

            SetTextPages();
        }

        protected virtual void SetTextPages()
        {
            currentPageText.text = ((currentPage + 1)).ToString();
        }
        
        protected override void CountCurrentNumPages()
        {
            // totalPages stores the index of the last page, not the number of pages. Three pages
            // give 2.
            totalPages = decksByPages.Count - 1;
        }
        
        public override void NextPage()
        {
            AudioManager.ClickSound();
            // After the last page this wraps to page 0.
            SetUp(decksByPages.ContainsKey(currentPage + 1) ? currentPage + 1 : 0);
        }

        public override void PrevPage()
        {
            AudioManager.ClickSound();
            // Before page 0 this wraps to the highest key, Count - 1.
            SetUp(decksByPages.ContainsKey(currentPage - 1)
                ? currentPage - 1
                : decksByPages.Count - 1);
        }
        
        protected override void ShowBrowsingButtons()
        {
            // The buttons appear only when there are more decks in the data than are visible on
            // the current page.
            browsingButtons.SetActive(_dataElements.Count > CurrentViewDecks.Count(obj => obj.gameObject.activeSelf));
        }
    }
