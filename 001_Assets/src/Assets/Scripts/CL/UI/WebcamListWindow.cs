using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// Window listing the connected webcams; picking one runs the callback given on opening.
    /// </summary>
    public class WebcamListWindow : MonoBehaviour
    {
        [SerializeField] private GameObject content;
        [SerializeField] private WebcamListView webcamListView;
        [SerializeField] private Button exitButton;

        public static WebcamListWindow Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            exitButton.onClick.RemoveAllListeners();
            exitButton.onClick.AddListener(Exit);
        }

        /// <summary>
        /// The list is read from the devices connected now, so a camera plugged in later shows on
        /// the next opening.
        /// </summary>
        public void OpenChoosePanel(Action<WebCamDevice> onWebcamChosen)
        {
            webcamListView.DataElements = WebCamTexture.devices
                .Select(webcam => new WebcamEntryData(webcam, onWebcamChosen))
                .ToList();
            content.SetActive(true);
        }

        public void Exit()
        {
            content.SetActive(false);
        }
    }
}
