/*
 * Canvas block for a webcam. The MonoBehaviour owns the UI parts and, in Start, hands them to a
 * WebcamBlockLogic together with callbacks for the blocker overlay and recording state. That logic
 * object does the camera selection, photos and recording. Start also tries to pick a camera and
 * adds the block to the current cell field's switchable list, and ManualOnDestroy undoes both. The
 * blocker overlay shows localized text asking the user to connect or choose a camera.
 * OnBlockStateChanged passes the recording state on to listeners.
 */
using System;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class WebcamBlock : BlockWithShowInReportSwitching, ISwitchableWithMeasurement
    {
        [SerializeField] private RawImage display;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;
        [SerializeField] private GameObject blocker;
        [SerializeField] private TMPro.TMP_Text blockerText;
        
        private const string CHOOSE_CAMERA = "newcl_label_1416";
        private const string CONNECT_CAMERA = "newcl_label_1415";
        private const string EVENT_LOCATION = "WebcamBlock";

        /// <summary>
        /// Item1 marks that Start has built the logic. Before that, GetLogic returns the tuple
        /// default, null.
        /// </summary>
        private (bool, WebcamBlockLogic) logic;
        public WebcamBlockLogic GetLogic()
        {
            return logic.Item2;
        }

        private void Start()
        {
            logic = (true,
                new WebcamBlockLogic(display, aspectRatioFitter, SetBlockerConnectCamera, SetBlockerChooseCamera,
                    DisableBlocker, InvokeBlockStateChanged));
            GetLogic().TrySetCamera();
            AddSelfToList();
        }

        public void TakePhoto()
        {
            SendEvent(UserEventType.EventType.TakePhoto, EVENT_LOCATION, "Take photo");
            StartCoroutine(GetLogic().TakingPhoto());
        }

        private void InvokeBlockStateChanged(bool state)
        {
            OnBlockStateChanged.Invoke(state);
        }
        /// <summary>
        /// The empty initial handler lets Invoke run with no subscribers.
        /// </summary>
        public event Action<bool> OnBlockStateChanged = a => { };

        public void OpenChooseCameraWindow()
        {
            SendEvent(UserEventType.EventType.ChooseWebCamera, EVENT_LOCATION, "Choose webcamera window");
            // The device picked in the window is passed straight to the logic's SetCamera.
            WebcamListWindow.Instance.OpenChoosePanel(GetLogic().SetCamera);
        }

        private void SetBlockerChooseCamera()
        {
            blockerText.text = LanguageControl.languagecontrol.GetbyIndex(CHOOSE_CAMERA);
            blocker.SetActive(true);
        }   
        
        private void SetBlockerConnectCamera()
        {
            blockerText.text = LanguageControl.languagecontrol.GetbyIndex(CONNECT_CAMERA);
            blocker.SetActive(true);
        }

        private void DisableBlocker()
        {
            blocker.SetActive(false);
        }

        public override string GetBlockType()
        {
            return "webcam";
        }

        public override void ManualOnDestroy(bool triggerEvent)
        {
            // Camera release and unregistering only happen if Start ran. Cancelling the recorder
            // happens in every case, and is skipped only when no recorder instance exists.
            if (logic.Item1)
            {
                GetLogic().UnSetCamera();
                RemoveSelfFromList();
            }

            WebcamRecorder.Instance?.CancelCapturing();
            base.ManualOnDestroy(triggerEvent);
        }

        protected override void SwitchToolbarHandlerByMode()
        {
            SetBlockToChoosableState();
        }

        protected override int MinSizeX => 8;
        protected override int MinSizeY => 5;

        public bool TryStart()
        {
            // The && short-circuits, so StartRecording is only called when the recorder reports it
            // can capture.
            return WebcamRecorder.Instance.CanStartCapturing && GetLogic().StartRecording();
        }

        public bool TryStop()
        {
            // Returns true only when a capture was running and a stop was requested.
            if (WebcamRecorder.Instance.IsCapturingNow)
            {
                GetLogic().StopRecording();
                return true;
            }
            return false;
        }

        public void AddSelfToList()
        {
            CanvasCL.Instance.CurrentCellField.AddSwitchable(this);
        }

        public void RemoveSelfFromList()
        {
            CanvasCL.Instance.CurrentCellField.RemoveSwitchable(this);
        }

        public bool IsOnCurrentPage()
        {
            // Uses activeSelf, so only this object's own active flag counts, not whether its
            // parents are active.
            return gameObject.activeSelf;
        }
    }
}
