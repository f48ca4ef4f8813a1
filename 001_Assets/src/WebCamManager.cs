/*
 * Drives a camera preview window. It picks a front or back device, starts a WebCamTexture and
 * polls it until the frames are real, then shows it in a RawImage and raises SuccessInitialize.
 * Its state lives in activeMode: each mode change swaps updateFunction, which Update runs every
 * frame after rotating the preview, and resets which record controls can be pressed. QR scanning
 * reuses this path: ShowQrScanner opens the camera at the scan zone's size and, once it is
 * initialised, switches to a mode that decodes each frame and hands the text to the caller.
 * HideWebcam stops the texture and ends recording or scanning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class WebCamManager : MonoBehaviour, ISaveRecordingFile
{
    [SerializeField] private RawImage renderImage = default;
    [SerializeField] private GameObject videoBroadcastWindow = default;
    [SerializeField] private GameObject switchCameraToBack = default;
    [SerializeField] private GameObject rotateDeviceWarning = default;
    [SerializeField] private Text errorTextField = default;

    [Header("Buttons and toggles")]
    [SerializeField] private Toggle startRecord = default;
    [SerializeField] private Toggle startStream = default;
    [SerializeField] private Button stopRecord = default;
    [SerializeField] private Button stopStream = default;

    [Header("For streaming test")]
    [SerializeField] private Image receivedImage = default;

    [Header("QrCode")] 
    [SerializeField] private RectTransform scanZone;

    #region Delegate

    private Action updateFunction = default;

    #endregion

    #region File Path

    private string outputFolderPath = default;
    public Action<string, byte[]> SaveRecordingFile { get; set; }

    #endregion

    #region Texture & material

    private WebCamTexture cameraTexture = default;
    private Texture2D receivedTexture = default;
    private Texture2D supportTexture = default;

    #endregion

    /// <summary>
    /// Raised once the preview shows real frames. ShowQrScanner hooks StartQrScanner here, and
    /// StartQrScanner removes itself on its first call.
    /// </summary>
    public event Action SuccessInitialize = () => { };
    
    public const long GBYTE = 1024L * 1024L * 1024L;
    /// <summary>
    /// This is 1024³ = 1,073,741,824 bytes plus 100,000,000, which gives 1,173,741,824.
    /// </summary>
    public const long GBYTEHUNGREDMBYTE = 1024L * 1024L * 1024L + 100L * 1000L * 1000L;

    private const int DEFAULT_WEBCAM_HEIGHT = 640;
    private const int DEFAULT_WEBCAM_WIDTH = 480;
    private const int WEBCAM_FRAMERATE = 30;
    /// <summary>
    /// Readiness is checked up to three times, two seconds apart, so a dead camera is reported
    /// after about six seconds.
    /// </summary>
    private const int WEBCAM_TAKE_PIXEL_MAX_ATTEMPTS = 3;
    private const int WEBCAM_BLACK_TEXTURE_SIZE = 16;
    private const int WEBCAM_DELAY_TAKE_PIXEL = 2;

    /// <summary>
    /// These are localization keys, resolved through GetLocalization in ShowErrorText.
    /// </summary>
    private const string NOT_FOUND_CAMERA = "interface_label_886";
    private const string NOT_PERMISSION_GRANTED = "interface_label_916";
    private const string NOT_SUPPORTED_CAMERA = "interface_label_1234";
    
    public bool CheckWebCam => WebCamTexture.devices.Length != 0;
    
    private readonly Rect defaultRect = new Rect(0, 0, 1, 1);
    /// <summary>
    /// A uvRect whose y starts at 1 with height -1 flips the image vertically.
    /// </summary>
    private readonly Rect fixedRect = new Rect(0, 1, 1, -1);
    private Vector3 rotationVector = new Vector3(0f, 0f, 0f);
    private readonly Vector3 defaultScale = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// A negative x scale mirrors the preview horizontally; it is used for front-facing cameras.
    /// </summary>
    private readonly Vector3 fixedScale = new Vector3(-1f, 1f, 1f);

    #region Webcam devices

    private WebcamMode activeMode;
    private WebCamDevice frontCam;
    private WebCamDevice backCam;
    private WebCamDevice activeCam;

    public static bool HasPermissionWebcam =>
        true;

    public enum WebcamMode
    {
        NotFoundCamera,
        NotPermission,
        StandBy,
        Record,
        QrCodeScanner,
        NotSupported
    }

    #endregion

    #region Initialise

    public void ShowWebcam()
    {
        // Requests a texture 480 wide by 640 tall, since the constants are passed as width then
        // height.
        ShowWebcam(DEFAULT_WEBCAM_WIDTH, DEFAULT_WEBCAM_HEIGHT);
    }

    private void ShowWebcam(int camWidth, int camHeight)
    {
        SpeechCashe.speechCashe.Stop();
        ShowWebCamWindow(true);
        // HasPermissionWebcam is always true, so RequestPermissionMicro takes its
        // alreadyPermission branch and Init runs at once, inside StartCoroutine's first step.
        StartCoroutine(RequestPermissionMicro(hasPerm =>
        {
            if (hasPerm)
            {
                Init(camWidth, camHeight);
                return;
            }

            NotHasPermission();
        }, _ => Init(camWidth, camHeight)));
    }

    private void Init(int camWidth, int camHeight)
    {
        if (InitCamera(camWidth, camHeight))
        {
            InitWebcamTexture();
        }
        else
        {
            NotFoundAvailableCamera();
        }
    }

    private bool InitCamera(int camWidth, int camHeight)
    {
        var devices = WebCamTexture.devices;
        if (devices.Length == 0)
        {
            cameraTexture = null;
            return false;
        }

        bool isFounFront = false;
        // If several devices share a facing, the last one listed wins; frontCam and backCam keep
        // their values from earlier calls.
        foreach (var device in devices)
        {
            if (device.isFrontFacing)
            {
                frontCam = device;
                isFounFront = true;
            }
            else
            {
                backCam = device;
            }
        }

        // Front cameras are preferred. Devices is non-empty here, so when there is no front camera
        // every device has gone to backCam.
        activeCam = isFounFront ? frontCam : backCam;

        cameraTexture = new WebCamTexture(activeCam.name, camWidth, camHeight, WEBCAM_FRAMERATE);

        ShowSwitchCameraButton();

        if (cameraTexture != null)
        {
            return true;
        }

        Debug.Log("Not create cameraTexture");
        return false;
    }

    private IEnumerator RequestPermissionMicro(Action<bool> response, Action<bool> alreadyPermission)
    {
        if (!HasPermissionWebcam)
        {
            response?.Invoke(HasPermissionWebcam);
        }
        else
        {
            alreadyPermission?.Invoke(true);
        }

        yield break;
    }

    private void InitWebcamTexture()
    {
        cameraTexture.Play();
        // The coroutine's first readiness check runs immediately. StandBy is set right after,
        // before readiness is known, and NotSupportedCamera may replace it later.
        StartCoroutine(SetUpRawImage());

        ChangeWebCamMode(WebcamMode.StandBy);
    }

    private IEnumerator SetUpRawImage()
    {
        int attempts = 0;
        LoadingProgress.isOn = true;
        // With a maximum of 3: if frames arrive during the second wait, the loop ends with
        // attempts at 2 and the camera is shown.
        while (!IsInitWebCam() && attempts < WEBCAM_TAKE_PIXEL_MAX_ATTEMPTS)
        {
            yield return new WaitForSeconds(WEBCAM_DELAY_TAKE_PIXEL);
            attempts++;
            Debug.Log(string.Format("Произвел взятие пикселя WebCamTexture, попытка: {0}", attempts));
        }
        LoadingProgress.isOn = false;
        
        // The camera is reported as unsupported only when it is still not ready after the last
        // attempt.
        if (attempts >= WEBCAM_TAKE_PIXEL_MAX_ATTEMPTS && !IsInitWebCam())
        {
            NotSupportedCamera();
            Debug.Log(string.Format("Не смог провести запуск WebCamTexture, затрачено попыток: {0}", attempts));
        }
        else
        {
            ShowErrorText(false, string.Empty);
            renderImage.texture = cameraTexture;
            renderImage.material.mainTexture = cameraTexture;
            FixBlackTexture();
            SuccessInitialize();

            Debug.Log(string.Format("Успешный запуск WebCamTexture, попытка: {0}", attempts));
        }
    }

    private void FixBlackTexture()
    {
        // Converts the shown texture with ToTexture2D and restarts the camera once when IsBlack
        // reports it; no further check follows the restart.
        if (!renderImage.texture.ToTexture2D().IsBlack())
        {
            return;
        }

        Debug.Log("Наблюдаю черную текстуру, делаю перезапуск камеры");
        
        cameraTexture.Stop();
        cameraTexture.Play();
    }
    
    private bool IsInitWebCam()
    {
        if (!cameraTexture.isPlaying)
        {
            return false;
        }

        // A size matching 16 through IsEqualsTo counts as not ready yet.
        if (WEBCAM_BLACK_TEXTURE_SIZE.IsEqualsTo(cameraTexture.width, cameraTexture.height))
        {
            return false;
        }

        var pixels = cameraTexture.GetPixels();
        var randomPixel = pixels.GetRandomElement();
        // A frame counts as live only if some pixel differs from one picked at random, so a
        // uniform frame, such as an all-black one, fails.
        return pixels.Any(pixel => pixel != randomPixel);
    }

    private void ResetRawImage()
    {
        renderImage.texture = null;
        renderImage.material.mainTexture = null;
    }

    private void NotFoundAvailableCamera()
    {
        ResetRawImage();
        ShowErrorText(true, NOT_FOUND_CAMERA);
        ChangeWebCamMode(WebcamMode.NotFoundCamera);
    }

    private void NotSupportedCamera()
    {
        ShowErrorText(true, NOT_SUPPORTED_CAMERA);
        ChangeWebCamMode(WebcamMode.NotSupported);
        // The mode is set before StopWork, so StopWork's switch matches neither Record nor
        // QrCodeScanner, and the NotSupported mode has already cleared updateFunction.
        StopWork();
    }

    private void NotHasPermission()
    {
        ResetRawImage();
        ShowErrorText(false, NOT_PERMISSION_GRANTED);
        ChangeWebCamMode(WebcamMode.NotPermission);
    }

    public void HideWebcam()
    {
        StopWork();
        ShowWebCamWindow(false);
    }

    private void StopWork()
    {
        if (cameraTexture != null)
        {
            cameraTexture.Stop();
        }
        ResetRawImage();

        // Ending the mode's work leaves activeMode unchanged; only the next ChangeWebCamMode
        // alters it.
        switch (activeMode)
        {
            case WebcamMode.Record:
                StopWebcamCapture();
                break;
            case WebcamMode.QrCodeScanner:
                StopQrCodeScanner();
                break;
        }
    }

    public void ShowWebCamWindow(bool show)
    {
        videoBroadcastWindow.SetActive(show);
    }

    private void ShowErrorText(bool show, string errorID)
    {
        errorTextField.gameObject.SetActive(show);
        errorTextField.text = errorID.GetLocalization();
    }

    private void ShowSwitchCameraButton()
    {
        var hasBackCamNameProperty = !string.IsNullOrEmpty(backCam.name);
        var hasFrontCamNameProperty = !string.IsNullOrEmpty(frontCam.name);

        // The switch button appears only when both a front and a back device name are known.
        switchCameraToBack.SetActive(hasBackCamNameProperty && hasFrontCamNameProperty);
    }

    public void SwitchCamera()
    {
        cameraTexture.Stop();
        // The coroutine starts while the texture is stopped, so its first check fails and
        // readiness is retested two seconds after the new device starts playing.
        StartCoroutine(SetUpRawImage());

        // Toggles between the two devices: from back to front, otherwise to back.
        if (activeCam.name == backCam.name)
        {
            cameraTexture.deviceName = frontCam.name;
            activeCam = frontCam;
        }
        else
        {
            cameraTexture.deviceName = backCam.name;
            activeCam = backCam;
        }
        cameraTexture.Play();
    }

    #region SetOrientation

    private void SetDefaultOrientation()
    {
        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    private void SetIOSScreenOrientation()
    {
        // The front camera gets LandscapeLeft and the back one LandscapeRight; the rotate warning
        // stays up until HideRotateWarning is called.
        Screen.orientation = activeCam.isFrontFacing
            ? ScreenOrientation.LandscapeLeft
            : ScreenOrientation.LandscapeRight;
        ShowRotateWarning();
    }

    private void ShowRotateWarning()
    {
        rotateDeviceWarning.SetActive(true);
    }

    public void HideRotateWarning()
    {
        rotateDeviceWarning.SetActive(false);
    }

    #endregion

    #endregion

    #region Rotation Image

    private void RotationRenderImage()
    {
        // Counter-rotates the preview by the camera's reported angle, e.g. an angle of 90 becomes
        // a z of -90.
        rotationVector.z = -cameraTexture.videoRotationAngle;
        renderImage.rectTransform.localEulerAngles = rotationVector;

        renderImage.uvRect = cameraTexture.videoVerticallyMirrored ? fixedRect : defaultRect;

        renderImage.rectTransform.localScale = activeCam.isFrontFacing 
            ? fixedScale 
            : defaultScale;
    }

    #endregion

    #region Mode  

    private void ChangeWebCamMode(WebcamMode newMode)
    {
        // Every mode change rebuilds the per-frame action and the record controls' interactable
        // state from activeMode.
        activeMode = newMode;
        SetWebcamCaptureAction();
        SetStateSelectableGUI();
    }

    private void SetWebcamCaptureAction()
    {
        // StandBy and Record watch for the camera disappearing, and NotFoundCamera retries init
        // every frame until a device appears. NotPermission waits for permission, and the
        // remaining modes get no action.
        switch (activeMode)
        {
            case WebcamMode.StandBy:
                updateFunction = new Action(() =>
                {
                    if (!CheckWebCam)
                    {
                        NotFoundAvailableCamera();
                    }
                });
                break;
            case WebcamMode.NotFoundCamera:
                updateFunction = new Action(() =>
                {
                    if (InitCamera(DEFAULT_WEBCAM_WIDTH, DEFAULT_WEBCAM_HEIGHT))
                    {
                        InitWebcamTexture();
                    }
                });
                break;
            case WebcamMode.NotPermission:
                updateFunction = new Action(() =>
                {
                    if (HasPermissionWebcam)
                    {
                        Init(DEFAULT_WEBCAM_WIDTH, DEFAULT_WEBCAM_HEIGHT);
                    }
                });
                break;
            case WebcamMode.Record:
                updateFunction = new Action(() =>
                {
                    if (!CheckWebCam)
                    {
                        StopWebcamCapture();
                        NotFoundAvailableCamera();
                    }
                });
                break;
            case WebcamMode.QrCodeScanner:
                updateFunction = new Action(() =>
                {
                    if (!CheckWebCam)
                    {
                        NotFoundAvailableCamera();
                        return;
                    }
                    // Decodes every frame and passes each result to the subscribers, including
                    // empty text when no code is visible and null when decoding throws.
                    getQrCodeGeneratorResponse(QRCodeGenerator.Decode(cameraTexture));
                });
                break;
            default:
                updateFunction = null;
                break;
        }
    }
    
#endregion

    #region GUI

    private void Update()
    {
        if (cameraTexture != null && cameraTexture.isPlaying)
        {
            // Rotation and mirroring are reapplied every frame while the texture plays, before the
            // mode action runs.
            RotationRenderImage();
        }
        updateFunction?.Invoke();
    }

    private void SetStateSelectableGUI()
    {
        // The record and stream toggles are usable only in StandBy and the stop button only in
        // Record; stopStream is left as it is.
        startRecord.interactable = activeMode == WebcamMode.StandBy;
        startStream.interactable = activeMode == WebcamMode.StandBy;
        
        stopRecord.interactable = activeMode == WebcamMode.Record;
    }

    #endregion

    #region Record

    public void SetUpOutPathFolder(string outputFolderPath)
    {
        // CreateDirectory also creates any missing parent folders and does nothing if the folder
        // already exists.
        Directory.CreateDirectory(outputFolderPath);
        this.outputFolderPath = outputFolderPath;
    }

    public async void StartWebcamCapture()
    {
        // Toggle on means Record and off means StandBy; StopWebcamCapture only clears the toggle.
        ChangeWebCamMode(startRecord.isOn
            ? WebcamMode.Record
            : WebcamMode.StandBy);
    }

    public void StopWebcamCapture()
    {
        startRecord.isOn = false;
    }

    private async void ReSaveVideoToDrasavoFolder(string capturingPath)
    {
        // SetUpOutPathFolder must run first, because the copy goes to outputFolderPath under a
        // name from CreateDateFilename. Writing the copy and deleting the source run on a worker
        // through UniTask.Run, and SaveRecordingFile then receives the new path and the bytes.
        var capturingBytes = await File.ReadAllBytesAsync(capturingPath);
        var capturingFilename = Path.GetFileName(capturingPath);
        var outPutPath = outputFolderPath + "/" + FileExplorerManager.CreateDateFilename(capturingFilename);

        await UniTask.Run(() =>
        {
            File.WriteAllBytes(outPutPath, capturingBytes);
            File.Delete(capturingPath);
        });

        SaveRecordingFile(outPutPath, capturingBytes);
    }

    #endregion

    #region QrCode

    /// <summary>
    /// Starts as a no-op, so invoking it never needs a null check.
    /// </summary>
    private event Action<string> getQrCodeGeneratorResponse = (_) => { };

    public void ShowQrScanner(Action<string> getQrCode)
    {
        SuccessInitialize += StartQrScanner;
        // Each call adds the callback again, and StopQrCodeScanner drops all of them by resetting
        // to a single no-op.
        getQrCodeGeneratorResponse += getQrCode;
        var sampleRect = scanZone.rect;
        // The camera is requested at the scan zone's size, truncated to whole pixels.
        ShowWebcam((int) sampleRect.width, (int) sampleRect.height);
    }

    private void StartQrScanner()
    {
        SuccessInitialize -= StartQrScanner;
        ChangeWebCamMode(WebcamMode.QrCodeScanner);
    }

    private void StopQrCodeScanner()
    {
        getQrCodeGeneratorResponse = (_) => { };
    }

    #endregion
}
