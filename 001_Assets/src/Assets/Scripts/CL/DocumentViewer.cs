/*
 * Shows a PDF from the custom or temp file folders one page at a time in a panel, scaling each
 * page to fit its parent rect and updating the page label and the arrow buttons. ShowDocument
 * finds the file and opens a PdfReader, and ShowPage renders through that reader.
 * SwitchPanel(false) hides the panel and disposes the reader, so pages can only be turned between
 * a ShowDocument call and the next hide. Other extensions and files that can't be found only log
 * an error and show a red message with a label key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class DocumentViewer : MonoBehaviour
    {
        [SerializeField]
        private GameObject showDocumentPanel;
        [SerializeField]
        private RectTransform parentRectTransform;
        [SerializeField]
        private RawImage rawImage;
        [SerializeField]
        private Button nextPageButton;
        [SerializeField]
        private Button previousPageButton;
        [SerializeField]
        private Sprite enablePreviousButtonSprite;
        [SerializeField]
        private Sprite disablePreviousButtonSprite;
        [SerializeField]
        private Sprite enableNextButtonSprite;
        [SerializeField]
        private Sprite disableNextButtonSprite;
        [SerializeField]
        private TMP_Text pageNumber;

        private const string PDF_EXTENSION = ".pdf";
        private const string WRONG_FORMAT_LABEL = "wrong_format";
        private const string FAILED_TO_FIND_THE_FILE = "newcl_label_1479";

        /// <summary>
        /// Set by ShowPdf and disposed when the panel is hidden; every page and page-count call
        /// goes through it.
        /// </summary>
        private DocumentReader currentReader;

        /// <summary>
        /// Zero-based; the label shows this value plus one.
        /// </summary>
        private int currentPage;

        public static DocumentViewer Instance { get; private set; }

        private void Awake()
        {
            // Registers this object as Instance through SingletonHelper.
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
        }

        public void ShowDocument(string fileID)
        {
            string extension = System.IO.Path.GetExtension(fileID);
            // The comparison is exact, so a file ending in ".PDF" is treated as unsupported.
            if (extension == PDF_EXTENSION)
            {
                if (PictureRepository.Instance.TryGetPathInCustomOrTempDirByName(fileID, out string filePathPdf))
                {
                    ShowPdf(filePathPdf);
                    return;
                }

                Debug.LogError("Failed to find file: " + fileID);
                LoadingProgress.instance.RedProgramMessageShow(FAILED_TO_FIND_THE_FILE, null, 1.5f, true);
                return;
            }

            Debug.LogError("Unsupported file extension: " + extension);
            LoadingProgress.instance.RedProgramMessageShow(WRONG_FORMAT_LABEL, null, 1.5f, true);
        }

        /// <summary>
        /// There is no bounds check here; the buttons are disabled on the first and last page,
        /// which keeps calls from the UI in range.
        /// </summary>
        public void NextPage()
        {
            ShowPage(currentPage + 1);
        }

        public void PreviousPage()
        {
            ShowPage(currentPage - 1);
        }

        private void ShowPdf(string path)
        {
            currentReader = new PdfReader(path);
            // The first page is drawn before the panel becomes visible.
            ShowPage(0);
            SwitchPanel(true);
        }

        public void SwitchPanel(bool show)
        {
            showDocumentPanel.SetActive(show);
            // Closing disposes the reader, so a previous ShowPdf must have created it.
            if (!show)
            {
                currentReader.Dispose();
            }
        }

        private void ShowPage(int number)
        {
            currentPage = number;
            (Texture2D pageImage, Vector2 originalSize) = currentReader.GetPageAsTexture(currentPage);
            DrawPage(pageImage, originalSize);
            SetPageCounterState();
        }

        private void DrawPage(Texture2D texture, Vector2 pageSize)
        {
            rawImage.texture = texture;
            Vector2 rawImageNewSize = ScaleSizeToFit(pageSize);
            rawImage.rectTransform.sizeDelta = rawImageNewSize;
        }

        private void SetPageCounterState()
        {
            pageNumber.text = (currentPage + 1).ToString();
            SetPageButtonsState();
        }

        private void SetPageButtonsState()
        {
            SetNextButtonState();
            SetPreviousButtonState();
        }

        private void SetPreviousButtonState()
        {
            if (currentPage - 1 < 0)
            {
                previousPageButton.image.sprite = disablePreviousButtonSprite;
                previousPageButton.interactable = false;
                return;
            }

            previousPageButton.image.sprite = enablePreviousButtonSprite;
            previousPageButton.interactable = true;
        }

        private void SetNextButtonState()
        {
            // Asks the reader for its page count on every page change.
            if (currentPage + 1 >= currentReader.GetPageCount())
            {
                nextPageButton.image.sprite = disableNextButtonSprite;
                nextPageButton.interactable = false;
                return;
            }

            nextPageButton.image.sprite = enableNextButtonSprite;
            nextPageButton.interactable = true;
        }

        /// <summary>
        /// Uses the smaller of the two scale factors so the aspect ratio is kept. A parent of
        /// 800x600 and a page of 1000x500 give ratios 0.8 and 1.2, so the page is drawn at 800x400.
        /// </summary>
        private Vector2 ScaleSizeToFit(Vector2 originalSize)
        {
            float xRatio = parentRectTransform.rect.size.x / originalSize.x;
            float yRatio = parentRectTransform.rect.size.y / originalSize.y;
            float minRatio = Mathf.Min(xRatio, yRatio);
            float newXSize = originalSize.x * minRatio;
            float newYSize = originalSize.y * minRatio;
            return new Vector2(newXSize, newYSize);
        }
    }
}
