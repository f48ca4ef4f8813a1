/*
 * A card in the videos list that shows one EducationalVideo. It shows the icon tinted by whether a
 * preview exists, the title and description, the URL in a copyable input field, and a play or a
 * no-internet badge chosen from State. SetData and SetSpriteAfterLoad both end in UpdateGUI, which
 * redraws every field from data. A click passes the card's own video to that video's OnClick
 * callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CardsApp.EducationalVideos
{
    public class EducationalVideoGUI : DataHolderGUI<EducationalVideo>, IPointerClickHandler, IDownloadedSprite
    {
        [SerializeField] private Image icon;
        [SerializeField] private Image playIcon;
        [SerializeField] private Image notInternetIcon;
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text description;
        [SerializeField] private TMP_InputField referenceInputField;
        [SerializeField] private Color defaultColor;
        [SerializeField] private Color noIconColor;
        private const string COPY_TO_CLIPBOARD = "interface_label_1201";

        /// <summary>
        /// Exposes the icon image as the graphic that downloaded sprites are shown on.
        /// </summary>
        public MaskableGraphic Maskable => icon;

        public void OnPointerClick(PointerEventData eventData)
        {
            data.OnClick(data);
        }

        public override void SetData(EducationalVideo data)
        {
            base.SetData(data);
            UpdateGUI();
        }

        public void OnClickCopyClipboard()
        {
            // Copies the URL text currently in the field, then shows a 3-second message under the
            // label key.
            referenceInputField.text.CopyToClipboard();
            LoadingProgress.instance.GreenProgramMessageShow(COPY_TO_CLIPBOARD, 3f, true);
        }

        /// <summary>
        /// Only the displayed sprite is cleared; data.PreviewSprite stays, so the next UpdateGUI
        /// puts the preview back.
        /// </summary>
        public void ClearSprite()
        {
            icon.sprite = null;
        }

        private void UpdateGUI()
        {
            // defaultColor is used when a preview exists and noIconColor when it does not.
            icon.color = data.PreviewSprite != null ? defaultColor : noIconColor;
            icon.sprite = data.PreviewSprite;
            title.text = data.Title;
            description.text = data.Description;
            referenceInputField.text = data.URL;

            // Any state other than HasInternetConnection shows the no-internet badge instead of
            // the play badge.
            if (data.State == VideoStates.HasInternetConnection)
            {
                UpdateGUIHasInternet();
            }
            else
            {
                UpdateGUINoInternet();
            }
        }

        private void UpdateGUIHasInternet()
        {
            playIcon.gameObject.SetActive(true);
            notInternetIcon.gameObject.SetActive(false);
        }

        private void UpdateGUINoInternet()
        {
            playIcon.gameObject.SetActive(false);
            notInternetIcon.gameObject.SetActive(true);
        }

        /// <summary>
        /// Stores the sprite on the shared data object itself, so later redraws keep it, then
        /// refreshes the whole card.
        /// </summary>
        public void SetSpriteAfterLoad(Sprite sprite)
        {
            data.PreviewSprite = sprite;
            UpdateGUI();
        }
    }
}
