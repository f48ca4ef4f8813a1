/*
 * Widget panel for a webcam block. Its button handlers forward to the cached block or to the
 * block's logic, and it swaps the start and stop recording buttons. Init caches the block and
 * subscribes to OnBlockStateChanged, so the listed buttons become non-interactable while the block
 * reports it is busy. OnDestroy removes that subscription. The media folder button opens a file
 * explorer on the image folder where photos are saved.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class WebcamWidgetView : BaseWidgetWithShowModeEditingView<WebcamBlock>
    {
        [SerializeField] private List<Button> buttons;
        [SerializeField] private Button startRecordingButton;
        [SerializeField] private Button stopRecordingButton;

        private const string SUCCESS_UPLOAD_MESSAGE = "newcl_label_1663";
        private WebcamBlock cachedBlock;
        
        /// <summary>
        /// blocked true makes every listed button non-interactable; false restores them all.
        /// </summary>
        private void SetButtonsState(bool blocked)
        {
            foreach (Button button in buttons)
            {
                button.interactable = !blocked;
            }
        }

        public override void Init(WebcamBlock entity)
        {
            base.Init(entity);
            // The cached block is used by every handler and by OnDestroy, so Init must run first.
            cachedBlock = entity;
            cachedBlock.OnBlockStateChanged += SetButtonsState;
        }

        public void OnChooseCameraPressed()
        {
            cachedBlock.OpenChooseCameraWindow();
        }

        public void OnOpenMediaFolderPressed()
        {
            StudyMediaManager.Instance.OpenFileExplorerInTargetDirToUploadFile(OnFileUploadedSuccesfully,
                FileExplorerManager.SystemExplorerSettings.ImageAndVideo,
                Application.persistentDataPath + "/image/");
        }

        public void OnSetCameraPressed()
        {
            cachedBlock.GetLogic().TrySetCamera();
        }

        public void OnUnSetCameraPressed()
        {
            cachedBlock.GetLogic().UnSetCamera();
        }

        public void OnTakePhotoPressed()
        {
            cachedBlock.TakePhoto();
        }

        /// <summary>
        /// The buttons are swapped without looking at StartRecording's result.
        /// </summary>
        public void OnStartRecordingPressed()
        {
            cachedBlock.GetLogic().StartRecording();
            startRecordingButton.gameObject.SetActive(false);
            stopRecordingButton.gameObject.SetActive(true);
        }
        
        public void OnStopRecordingPressed()
        {
            cachedBlock.GetLogic().StopRecording();
            startRecordingButton.gameObject.SetActive(true);
            stopRecordingButton.gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes so the block's event no longer calls this view after it is destroyed.
            cachedBlock.OnBlockStateChanged -= SetButtonsState;
        }

        private void OnFileUploadedSuccesfully()
        {
            LoadingProgress.instance.GreenProgramMessageShow(SUCCESS_UPLOAD_MESSAGE);
        }
    }
}
