/*
 * A window that holds the videos list and a channel-only panel under one canvas. InitAndShow
 * prepares the view, fills in the channel link and the list, then shows the videos panel.
 * ShowOnlyChannel shows just the channel panel, and Hide turns off the canvas and clears the
 * cards' sprites. The channel link always comes from the settings config.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using YouTube.Configs;

namespace CardsApp.EducationalVideos
{
    public class EducationalVideosWindow : MonoBehaviour
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] private EducationalVideosView view;
        [SerializeField] private GameObject onlyChannelWindow;
        [SerializeField] private GameObject videosWindow;
        [SerializeField] private SettingsConfig settings;
        [SerializeField] private TMP_InputField channelLinkInputField;
        private const string CHANNEL_LINK_COPY_TO_CLIPBOARD = "interface_label_1201";

        public void InitAndShow(List<EducationalVideo> videos)
        {
            // The view is initialised before SetVideosData assigns its elements.
            view.Init();
            channelLinkInputField.text = settings.ChannelLink;
            SetVideosData(videos);
            canvas.gameObject.SetActive(true);
            videosWindow.SetActive(true);
            onlyChannelWindow.SetActive(false);
        }

        public void ShowOnlyChannel()
        {
            canvas.gameObject.SetActive(true);
            videosWindow.SetActive(false);
            onlyChannelWindow.SetActive(true);
        }

        public void Hide()
        {
            canvas.gameObject.SetActive(false);
            // Only displayed sprites are cleared; each video keeps its PreviewSprite for the next
            // time the window is shown.
            view.ClearSprites();
        }

        public void SetVideosData(List<EducationalVideo> videos)
        {
            // Replacing the list here is enough to refresh the cards through the view.
            view.DataElements = videos;
        }

        public void OnClickChannel()
        {
            Application.OpenURL(settings.ChannelLink);
        }

        public void OnClickCopyChannel()
        {
            channelLinkInputField.text.CopyToClipboard();
            LoadingProgress.instance.GreenProgramMessageShow(CHANNEL_LINK_COPY_TO_CLIPBOARD, 3f, true);
        }

        /// <summary>
        /// Finds, through the view, the card that displays the given video.
        /// </summary>
        public EducationalVideoGUI GetGUI(EducationalVideo data)
        {
            return view.GetGUI(data);
        }
    }
}
