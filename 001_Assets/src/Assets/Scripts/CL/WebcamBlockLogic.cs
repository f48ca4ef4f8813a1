/*
 * Holds the webcam texture for one block. It picks a device, streams it into the RawImage, fits
 * the aspect ratio, saves PNG snapshots under persistentDataPath, and starts or stops recording
 * through WebcamRecorder. The owning block supplies callbacks for the blocker overlay and for
 * recording state. webCamTexture is the shared state: SetCamera replaces it, UnSetCamera clears
 * it, and the aspect fitter and StartRecording check it.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class WebcamBlockLogic
    {
        private WebCamTexture webCamTexture;
        
        private const string SUBFOLDER_NAME_PHOTO = "webcam_photos";
        private const string PHOTO_SAVED_LABEL = "newcl_label_1409";
        private const string RECORDING_STARTED = "newcl_label_1412";
        private const string EVENT_LOCATION = "WebcamBlockLogic";
        
        private const int DEFAULT_RESOLUTION_X = 640;
        private const int DEFAULT_RESOLUTION_Y = 480;
        private const int FPS = 15;
        
        private RawImage display;
        private AspectRatioFitter aspectRatioFitter;

        private Action SetBlockerConnectCamera;
        private Action SetBlockerChooseCamera;
        private Action DisableBlocker;
        
        private Action<bool> OnBlockStateChanged;
        
        public WebcamBlockLogic(RawImage display, AspectRatioFitter aspectRatioFitter, Action setBlockerConnectCamera, Action setBlockerChooseCamera, Action disableBlocker, Action<bool> onBlockStateChanged)
        {
            this.display = display;
            this.aspectRatioFitter = aspectRatioFitter;
            SetBlockerConnectCamera = setBlockerConnectCamera;
            SetBlockerChooseCamera = setBlockerChooseCamera;
            DisableBlocker = disableBlocker;
            OnBlockStateChanged = onBlockStateChanged;
        }
        
        public bool TrySetCamera()
        {
            // If a stream is already playing, it is left untouched and the method returns false.
            if (webCamTexture != null && webCamTexture.isPlaying)
            {
                return false;
            }

            SendEvent(UserEventType.EventType.SetWebCamera, EVENT_LOCATION, "Set webcamera");

            WebCamDevice[] devices = WebCamTexture.devices;

            foreach (WebCamDevice webcam in devices)
            {
                Debug.LogError("Found webcam: " + webcam.name);
            }

            // A camera is chosen automatically only when exactly one device exists, and only that
            // case returns true. With zero devices the connect prompt is shown; with two or more,
            // the choose prompt is shown.
            if (devices.Length == 1)
            {
                SetCamera(devices[0]);
                return true;
            }

            if (devices.Length == 0)
            {
                SetBlockerConnectCamera.Invoke();
                return false;
            }

            SetBlockerChooseCamera.Invoke();
            return false;
        }

        public void SetCamera(WebCamDevice webcam)
        {
            // The previous texture is stopped before it is replaced, so the old device stream
            // ends.
            webCamTexture?.Stop();
            DisableBlocker.Invoke();
            
            // Requests 640x480 at 15 fps. The device may deliver another size, which is why the
            // ratio is measured asynchronously afterward.
            webCamTexture = new WebCamTexture(webcam.name, DEFAULT_RESOLUTION_X, DEFAULT_RESOLUTION_Y, FPS);
            
            if (!webCamTexture.isPlaying)
            {
                webCamTexture.Play();
            }
            
            ConfigureAspectFitter(webCamTexture);
            display.texture = webCamTexture;
        }

        /// <summary>
        /// This is async void, so it runs detached from SetCamera. It yields each frame until a
        /// real size appears or the texture is swapped out.
        /// </summary>
        private async void ConfigureAspectFitter(WebCamTexture texture)
        {
            // The texture reports a 16x16 placeholder until the first frame arrives.
            while (texture == webCamTexture && texture.width <= 16)
            {
                await Task.Yield();
            }

            // If SetCamera or UnSetCamera replaced the texture in the meantime, that newer call
            // owns the ratio. Otherwise a 1280x720 frame, for example, gives a ratio of 1.777.
            if (texture != webCamTexture)
            {
                return;
            }

            var ratio = (float) texture.width / texture.height;
            aspectRatioFitter.aspectRatio = ratio;
        }

        public void UnSetCamera()
        {
            SendEvent(UserEventType.EventType.UnsetWebCamera, EVENT_LOCATION, "Unset webcamera");

            webCamTexture?.Stop();
            webCamTexture = null;
            SetBlockerChooseCamera.Invoke();
        }

        public IEnumerator TakingPhoto()
        {
            // Waiting for the end of the frame lets the current camera frame be read.
            yield return new WaitForEndOfFrame();

            Texture2D photo = new Texture2D(webCamTexture.width, webCamTexture.height);
            photo.SetPixels(webCamTexture.GetPixels());
            photo.Apply();
            
            //Encode to a PNG
            byte[] bytes = photo.EncodeToPNG();

            // This is the same image folder that the widget view's media folder button opens.
            string subdirPath = Application.persistentDataPath + "/image/" + SUBFOLDER_NAME_PHOTO;
    
            if (!Directory.Exists(subdirPath))
            {
                Directory.CreateDirectory(subdirPath);
            }
            
            var now = DateTimeOffset.Now.LocalDateTime.ToString();
            // The local time string, whose format depends on the culture, has spaces, dots, colons
            // and slashes turned into dashes to make a file name.
            now = now.Replace(' ', '-').Replace('.', '-').Replace(':', '-').Replace('/', '-');
            
            // The write is not awaited, so the coroutine ends while the file is still being
            // written. The saved message appears once the write completes.
            SaveFile(subdirPath + "/" + now + ".png", bytes);
        }

        private async Task SaveFile(string path, byte[] bytes)
        {
            await File.WriteAllBytesAsync(path, bytes);
            LoadingProgress.instance.GreenProgramMessageShow(PHOTO_SAVED_LABEL);
        }

        public bool StartRecording()
        {
            // Without a texture, nothing is sent or shown and the method returns false.
            if (webCamTexture == null)
            {
                return false;
            }

            SendEvent(UserEventType.EventType.StartRecording, EVENT_LOCATION, "Start recording");

            // The block is marked busy before capture starts. The recorder's completion callback
            // clears it again.
            OnBlockStateChanged.Invoke(true);
            WebcamRecorder.Instance.StartCapturing(webCamTexture, () =>
            {
                OnBlockStateChanged.Invoke(false);
            }, true);
            LoadingProgress.instance.GreenProgramMessageShow(RECORDING_STARTED);
            return true;
        }

        public void StopRecording()
        {
            SendEvent(UserEventType.EventType.StopRecording, EVENT_LOCATION, "Stop recording");
            WebcamRecorder.Instance.StopCapturing(true);
        }

        private void SendEvent(UserEventType.EventType eventType, string location, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, location, new EventDetails(details));
        }
    }
}
