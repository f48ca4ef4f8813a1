/*
 * Provides a Unity base component for editing and playing one kind of lesson element; subclasses
 * supply the element data T, its text limits and its media lists. Text in requestTextField is
 * checked against length limits, scanned for language and forbidden symbols, and decides which
 * voice buttons can be used. A voice comes either from server speech synthesis (robot) or from an
 * uploaded microphone recording, and both paths end in SetCreateSpeechId. The
 * createSpeechId/createSpeechText pair is the shared state that SetStateSoundsButs, RequestSounds
 * and createRequestId read. Custom images and videos first get an upload link, then a save dialog
 * stores the upload closure in saveCustomImageOnClick, which SaveCustomImage runs.
 */
using Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public abstract partial class LessonElementRequestManager<T> : MonoBehaviour, IExtractFirstFrame, IBrowseLessonElement where T : SerializablePicturesData
{
    /// <summary>
    /// Scene objects assigned in the inspector. The methods below dereference these fields
    /// directly, with no null checks.
    /// </summary>
    [Header("Editor, from base class")]
    [SerializeField] protected GameObject editorWindow;
    [SerializeField] protected GameObject lessonManageGUI;
    [SerializeField] protected GameObject warningLostRequest;
    [SerializeField] protected GameObject warningUnSafeRequest;
    [SerializeField] protected GameObject warningCantChangeRequest;
    [SerializeField] protected GameObject forkAlienLessonButton;
    /// <summary>
    /// Holds the element's text. Its length is checked against minQuantitySymbols and
    /// maxQuantitySymbols, and the same text feeds voice synthesis, language detection and
    /// createRequestId.
    /// </summary>
    [SerializeField] protected InputField requestTextField;
    [SerializeField] protected Sprite defaultSprite;
    [SerializeField] protected SearchContentController searchPictures;
    [SerializeField] protected SearchContentController searchSpeeches;
    [SerializeField] protected LessonElementRequestPicturesView picturesView;
    [SerializeField] protected CustomSpeechesRequestView customSpeechesView;
    /// <summary>
    /// Each holder here gets DisableButtonsText as its disabled-state hint in
    /// SetTextToolTipsButtons; recordVoiceToolTip gets DisableRecordButtonText instead.
    /// </summary>
    [SerializeField] protected List<IncapsulateToolTipHolder> toolTipsButtons;
    [SerializeField] protected IncapsulateToolTipHolder recordVoiceToolTip;
    [Header("Voice")]
    [SerializeField] protected Button playVoiceRequestText;
    [SerializeField] protected Button recordVoiceButton;
    [SerializeField] protected Button clearCurrentVoice;
    /// <summary>
    /// stopCustomClip and playVoiceRequestText are toggled as a pair: ShowStopCustomClipButton
    /// shows one and hides the other.
    /// </summary>
    [SerializeField] protected GameObject stopCustomClip;
    /// <summary>
    /// Markers that tell whether the attached voice was synthesized or recorded. SetStateSoundsButs
    /// sets them so that at most one is shown.
    /// </summary>
    [SerializeField] protected GameObject currentVoiceRoboMarker;
    [SerializeField] protected GameObject currentVoiceMicroMarker;
    [SerializeField] protected GameObject warningCreateVoice;
    /// <summary>
    /// Indexed by TrySetCurrentTextLanguage: 0 for Russian and for any other language not listed, 1
    /// for English, 2 for French. It therefore needs at least three entries.
    /// </summary>
    [SerializeField] protected Sprite[] countriesFlags;
    [SerializeField] protected Image countryImage;
    [Header("Microphone")]
    [SerializeField] protected MicrophoneRecorder microphoneRecorder;
    [Header("Custom images")]
    [SerializeField] protected LessonRequestCustomFilesSettings customFilesSettings;
    /// <summary>
    /// For images, the uploaded bytes come from this tool's CurrentCropTextureData, not from the
    /// original file bytes.
    /// </summary>
    [SerializeField] protected CropTexture cropInstrument;
    [SerializeField] protected GameObject blockedWindow;
    [SerializeField] protected GameObject beforeSaveCustomPicture;
    [SerializeField] protected Text saveCustomImageMain;
    [SerializeField] protected Text saveFileName;
    [SerializeField] protected CardToolTipHolder saveFileToolTip;
    /// <summary>
    /// Shows the extracted first frame of a video inside the save dialog.
    /// </summary>
    [SerializeField] protected Unity.VectorGraphics.SVGImage videoImageWarningSave;
    [SerializeField] protected TMP_Text videoErrorText;
    [SerializeField] protected UpLoadingFileProgressGUI loadingGUI;
    [SerializeField] protected ToolTipHolder saveImageToolTip;
    [SerializeField] protected GameObject warningDeleteFile;
    [SerializeField] protected Button confirmDeleteFile;
    [SerializeField] protected Text warningDeleteText;
    [SerializeField] protected ClassesView lessonsContainsDeleteFile;
    [SerializeField] protected Button saveCustomFileBut;
    [SerializeField] protected Button saveCustomVideoBut;
    /// <summary>
    /// All these texts get the same caption, which becomes the override label when the server
    /// reports that the file already exists.
    /// </summary>
    [SerializeField] protected List<Text> saveButsTexts;
    [SerializeField] protected GameObject warningAboutBigFile;
    [SerializeField] protected GameObject createTagWindow;
    [SerializeField] protected InputField createTagField;
    [SerializeField] protected Button saveCreatedTag;
    [Header("Video")]
    [SerializeField] protected UnityEngine.Video.VideoPlayer videoPlayerImage;
    [SerializeField] protected IntegratedVideoPlayer videoPlayerGUI;
    [Header("WebCam")]
    [SerializeField] protected WebCamManager webCamManager;
    [Header("Browsing lesson elements")]
    [SerializeField] private GameObject browsingLessonElements;
    [SerializeField] private Button nextLessonElement;
    [SerializeField] private Button prevLessonElement;
    [Header("Player, from base class")]
    [SerializeField] protected GameObject playerWindow;
    [SerializeField] protected Button playRequest;
    [Header("Element Add Window")]
    [SerializeField][Interface(typeof(IElementsLibraryPicturesManager))] protected Object elementsLibraryManager;

    /// <summary>
    /// Index of this element in the current lesson, or -1 when the element is not in it. Several
    /// methods test &gt;= 0 to decide whether the lesson-management UI is shown.
    /// </summary>
    protected int requestPositionInLesson = -1;
    /// <summary>
    /// Id of the attached voice and the text it was synthesized from. A non-empty id with empty
    /// text marks a microphone recording, as set by AfterSaveMicroVoice and
    /// SetCustomSpeechFromLibrary.
    /// </summary>
    protected string createSpeechId = "";
    protected string createSpeechText = "";
    /// <summary>
    /// Relative server paths passed to Statistics.ApiCall for voice synthesis, student recordings,
    /// upload links and deletion.
    /// </summary>
    protected const string CREATE_VOICE_URL = "/game/speech";
    protected const string CREATE_STUDENT_MICRO_URL = "/game/sound/student";
    public const string CREATE_LINK_FOR_CUSTOM_SOUND = "/game/lessons/sounds";
    protected const string CREATE_LINK_FOR_CUSTOM_IMAGE = "/game/lessons/files";
    protected const string DELETE_CUSTOM_FILE = "/game/lessons/file/del";

    /// <summary>
    /// Localization keys, resolved through LanguageControl.GetbyIndex or GetLocalization.
    /// </summary>
    protected const string TEXT_IN_FIELD = "interface_label_547";
    protected const string NAME = "interface_label_423";
    protected const string QUESTION = "interface_label_420";
    protected const string SO_SMALL = "interface_label_548";
    protected const string MIN_QUANTITY_SYMBOLS_TEXT = "interface_label_549";
    protected const string MAX_QUANTITY_SYMBOLS_TEXT = "interface_label_409";
    protected const string RECORD_NOT_FOUND_TEXT = "interface_label_607";
    protected const string RECORD_FOUND_VOICE = "interface_label_687";
    protected const string OVERRIDE_FILE = "interface_label_706";
    protected const string SAVE_CUSTOM_IMAGE = "interface_label_740";
    protected const string OVERRIDE_CUSTOM_IMAGE = "interface_label_705";
    protected const string SAVE_CUSTOM_VIDEO = "interface_label_731";
    protected const string OVERRIDE_CUSTOM_VIDEO = "interface_label_732";
    protected const string DELETE_FILE = "interface_label_778";
    protected const string SUCCESS_DELETE_FILE = "interface_label_779";
    protected const string FORBIDDEN_SYMBOLS_BLOCKED_CREATE_VOICE = "interface_label_885";
    protected const string FAILED_DELETE_SOUND_USED_IN_CUR_LESSON = "interface_label_941";
    protected const string IMPOSSIBLE_RECORD_VOICE_ON_THIS_LANGUAGE = "interface_label_945";
    protected const string VIDEO_NOT_SUPPORT_ERROR = "interface_label_1226";
    protected const string VIDEO_NOT_SUPPORT_ERROR_LINUX = "interface_label_1247";
    protected const string TAG_AMAZON_HEADER = "x-amz-tagging";
    public const string SYMBOLS_TEXT = "interface_label_410";

    /// <summary>
    /// Subclass hooks. requestType names the element for event names and for finding its lesson
    /// GUI; the others give the text limits, the data object and its media ids.
    /// </summary>
    protected abstract string requestType { get; }
    protected abstract int minQuantitySymbols { get; }
    protected abstract int maxQuantitySymbols { get; }
    protected abstract T RequestData { get; }
    protected abstract List<string> RequestImages { get; }
    protected abstract List<string> RequestCustomImages { get; }

    protected string currentRequestText => requestTextField.text;
    public int RequestPositionInLesson => requestPositionInLesson;
    public bool EditorShowed => editorWindow.activeSelf;
    public Sprite DefaultImage => defaultSprite;
    public UnityEngine.Video.VideoPlayer VideoMediaPlayer => videoPlayerImage;

    public const string MICRO_VOICE_CREATING_MARKER = "_MicroVoiceCreated";

    /// <summary>
    /// Id for the element: the current text, plus MICRO_VOICE_CREATING_MARKER when a microphone
    /// voice is attached (id set, text empty). For example, text "cat" with a recorded voice gives
    /// "cat_MicroVoiceCreated", while a robot voice or no voice leaves "cat".
    /// </summary>
    protected virtual string createRequestId =>
        currentRequestText + ((string.IsNullOrEmpty(createSpeechText) && !string.IsNullOrEmpty(createSpeechId)) ?
            MICRO_VOICE_CREATING_MARKER : "");

    /// <summary>
    /// Reverses createRequestId. It returns true and strips the trailing marker in place when the
    /// id ends with it. For example, "cat_MicroVoiceCreated" (21 chars, marker 18) gives markerIndex 3 and
    /// leaves "cat". Null or empty ids return false and are left unchanged.
    /// </summary>
    public static bool CheckMicroAndFilterRequestId(ref string requestId)
    {
        if (string.IsNullOrEmpty(requestId)) return false;

        string marker = MICRO_VOICE_CREATING_MARKER;

        // A negative markerIndex means the id is shorter than the marker, so the comparison is skipped.
        // Without that check Substring would throw.
        int markerIndex = requestId.Length - marker.Length;
        var result = markerIndex > -1 && marker == requestId.Substring(markerIndex);

        if (result)
        {
            requestId = requestId.Substring(0, markerIndex);
        }

        return result;
    }

    /// <summary>
    /// Has zero or one entry: the attached voice id, if there is one.
    /// </summary>
    protected virtual List<string> RequestSounds
        => string.IsNullOrEmpty(createSpeechId) ? new List<string>() : new List<string>() { createSpeechId };
    /// <summary>
    /// True when the current lesson is neither new nor personal. RecordNewRoboVoice then shows the
    /// fork prompt instead of creating a voice.
    /// </summary>
    protected bool checkCantChangeCustomFiles
        => !(CardsAppLessonsController.Instance.CurrentLessonNew || CardsAppLessonsController.Instance.PersonalLesson);

    public void ClickSound() => AudioManager.ClickSound();

    /// <summary>
    /// Both limits are inclusive. With a minimum of 3 and a maximum of 100, lengths 3 through 100
    /// pass.
    /// </summary>
    protected bool CheckMinQuantitySymbols => requestTextField.text.Length >= minQuantitySymbols;
    protected bool CheckMaxQuantitySymbols => requestTextField.text.Length <= maxQuantitySymbols;
    public bool CheckRequestIdIntoLimits => CheckMinQuantitySymbols && CheckMaxQuantitySymbols;
    /// <summary>
    /// An element counts as complete when its text is within the limits or when a voice is
    /// attached, so a voice alone is enough even if the text is empty.
    /// </summary>
    public virtual bool CheckAllComponentsRequest => CheckRequestIdIntoLimits || !string.IsNullOrEmpty(createSpeechId);
    protected IElementsLibraryPicturesManager elementsLibraryPicturesManager;

    /// <summary>
    /// Logs an In or Out event named requestType + "Editor" before toggling the window, so every
    /// open and close is recorded.
    /// </summary>
    public void RequestEditorSetActive(bool show)
    {
        EventProcessor.Instance.AddEvent(show ? UserEventType.EventType.In : UserEventType.EventType.Out, requestType + "Editor");
        editorWindow.SetActive(show);
    }

    protected void RequestPlayerSetActive(bool show)
    {
        EventProcessor.Instance.AddEvent(show ? UserEventType.EventType.In : UserEventType.EventType.Out, requestType + "Player");
        playerWindow.SetActive(show);
    }

    public virtual void ShowRequestEditor()
    {
        RequestEditorSetActive(true);
        ContentController.Instance.HideCurrentAnyPicturesView(true);
    }

    /// <summary>
    /// Restores the lesson's own view, closes any message, hides the unsaved warning, rebuilds the
    /// lesson view, stops speech and clears the voice, so the next opening starts with no voice
    /// attached.
    /// </summary>
    public virtual void HideRequestEditor()
    {
        CardsAppLessonsController.Instance.ViewNewAlienLessonElement(CardsAppLessonsController.Instance.CurrentPlayingElement);
        LoadingProgress.instance.CloseMessage();
        RequestEditorSetActive(false);
        ShowWarningUnSafeFactRequest(false);
        ContentController.Instance.HideCurrentAnyPicturesView(false);
        CardsAppLessonsController.Instance.BuildCurrentLessonView();
        SpeechCashe.speechCashe.Stop();
        SetCreateSpeechId("", "");
    }

    /// <summary>
    /// Routes through CheckIsSavedRequestAndHide so that an override can decide whether
    /// HideRequestEditor runs now or later.
    /// </summary>
    public virtual void SafetyHideRequestEditor() => CheckIsSavedRequestAndHide(HideRequestEditor);

    protected System.Action onClickHideWarningUnSafeRequest;
    /// <summary>
    /// The base version only stores the action and returns true, without invoking it.
    /// OnClickHideWarningUnSafeRequest runs whichever action was stored last.
    /// </summary>
    protected virtual bool CheckIsSavedRequestAndHide(System.Action onClickHide)
    {
        onClickHideWarningUnSafeRequest = onClickHide;
        return true;
    }

    public void OnClickHideWarningUnSafeRequest()
    {
        ClickSound();
        // Needs an earlier CheckIsSavedRequestAndHide call, because the field is null until that
        // call assigns it.
        onClickHideWarningUnSafeRequest.Invoke();
    }

    /// <summary>
    /// Clears the editor with null sprites and null data before hiding it.
    /// </summary>
    public void HideAfterAddNewRequest()
    {
        SetUpEditorWindow(null, null);
        HideRequestEditor();
    }

    public virtual void ShowRequestPlayer()
    {
        RequestPlayerSetActive(true);
        ContentController.Instance.HideCurrentAnyPicturesView(true);
    }

    public virtual void HideRequestPlayer()
    {
        RequestPlayerSetActive(false);
        ContentController.Instance.HideCurrentAnyPicturesView(false);
        SpeechCashe.speechCashe.Stop();
    }

    public virtual void LessonManageGUIShow(bool show) => lessonManageGUI.SetActive(show);
    public virtual void ShowWarningLostFactRequest(bool show) => warningLostRequest.SetActive(show);
    public virtual void ShowWarningUnSafeFactRequest(bool show) => warningUnSafeRequest.SetActive(show);

    /// <summary>
    /// Hands the lesson GUI for this requestType live getters rather than values. It then always
    /// reads the current RequestData, editor visibility, completeness and position. The school UI
    /// is shown only while the element sits in the lesson.
    /// </summary>
    protected void LinkLessonGUI()
    {
        var manager = LessonManageGUIController.Instance.GUIByType(requestType);
        manager.LinkLessonElement(() => RequestData, () => editorWindow.activeSelf);
        manager.SetUpDelegates(AfterChangeLessonRequestFromLesson, () => CheckAllComponentsRequest, () => RequestPositionInLesson);
        SetInteractableLessonBut();
        manager.ShowCardsAppSchoolUI(requestPositionInLesson >= 0);
        SetTextToolTipsButtons();
    }

    protected virtual void Start()
    {
        // When the custom-files filters change, the library search for that kind of file is run
        // again, so the list matches the new filter.
        customFilesSettings.SetAfterChangeAction((LessonRequestCustomFilesSettings.SettingsType type) =>
        {
            if (type == LessonRequestCustomFilesSettings.SettingsType.Images) searchPictures.Search();
            else if (type == LessonRequestCustomFilesSettings.SettingsType.Speeches) searchSpeeches.Search();
        });
        SetMicroActions();
        // Cast from the serialized Object. The result is null when the assigned object does not
        // implement the interface.
        elementsLibraryPicturesManager = (elementsLibraryManager) as IElementsLibraryPicturesManager;
    }

    /// <summary>
    /// True while a video's first frame is being extracted. WaitUnBlockedPlayer waits for it to
    /// become false, and SetWarningSaveVideoImage clears it.
    /// </summary>
    public bool ProcessExtractFirstFrame { get; protected set; }

    /// <summary>
    /// Hint for disabled buttons: the "too few symbols" message while the text is short, otherwise
    /// just a pair of quotes.
    /// </summary>
    protected virtual string DisableButtonsText => !CheckMinQuantitySymbols ? GetFewSymbolsText(true) : "\"\"";
    /// <summary>
    /// Chooses the record-button hint in priority order: text too short, then forbidden symbols,
    /// then the "voice found" text when the detected language matches the UI language, else the
    /// wrong-language text. It reads containsForbiddenSymbols and createdVoiceTextLanguage as last
    /// set by SetStateSoundsButs and TrySetCurrentTextLanguage.
    /// </summary>
    protected virtual string DisableRecordButtonText
        => LanguageControl.languagecontrol.GetbyIndex(!CheckMinQuantitySymbols ? RECORD_NOT_FOUND_TEXT :
            containsForbiddenSymbols ? FORBIDDEN_SYMBOLS_BLOCKED_CREATE_VOICE :
            createdVoiceTextLanguage == LanguageControl.languagecontrol.Language ? RECORD_FOUND_VOICE : IMPOSSIBLE_RECORD_VOICE_ON_THIS_LANGUAGE);

    /// <summary>
    /// Joins localized pieces with minQuantitySymbols. Passing true uses the NAME label for the
    /// field; passing false uses QUESTION.
    /// </summary>
    protected string GetFewSymbolsText(bool name)
        => LanguageControl.languagecontrol.GetbyIndex(TEXT_IN_FIELD) + " «" + LanguageControl.languagecontrol.GetbyIndex(name ? NAME : QUESTION) + "» "
            + LanguageControl.languagecontrol.GetbyIndex(SO_SMALL) + " " + LanguageControl.languagecontrol.GetbyIndex(MIN_QUANTITY_SYMBOLS_TEXT) + " " + minQuantitySymbols.ToString()
            + " " + LanguageControl.languagecontrol.GetbyIndex(SYMBOLS_TEXT);

    /// <summary>
    /// The order of these steps matters. The editor is shown before SetUpEditorWindow loads the
    /// data. The position is stored before LessonManageGUIShow, the browse handler and
    /// LinkLessonGUI read it. The sound buttons are refreshed only after the data is loaded.
    /// </summary>
    public virtual void SetupAndShowEditorWindow(List<Sprite> sprite = null, T data = null, int lessonPosition = -1)
    {
        ShowForkAlienLesson();
        ShowRequestEditor();
        SetUpEditorWindow(sprite, data);
        SetLessonPosition(lessonPosition);
        LessonManageGUIShow(lessonPosition >= 0);
        SetStateSoundsButs();
        BrowseLessonElementHandler.BrowsingLessonElementsShow(this);
        LinkLessonGUI();
    }

    protected void SetLessonPosition(int position) => requestPositionInLesson = position;

    public void SetEditorTextField(string newText)
    {
        if(requestTextField.text != newText)
            requestTextField.text = newText;
    }

    public abstract void SetUpEditorWindow(List<Sprite> sprites, T data);
    public abstract void ShowExplorer();

    /// <summary>
    /// After the lesson changes, looks up this element's last index by its data. A result of -1
    /// means it was removed, which shows the lost-element warning and updates browsing.
    /// </summary>
    public void AfterChangeLessonRequestFromLesson()
    {
        SetLessonPosition(CardsAppLessonsController.Instance.CurrentLesson.LessonElementLastIndexById(RequestData));
        ShowWarningLostFactRequest(requestPositionInLesson < 0);
        BrowseLessonElementHandler.BrowsingLessonElementsShow(this);
    }

    /// <summary>
    /// Any of these characters in the text blocks voice synthesis; SetStateSoundsButs disables the
    /// record button when one appears.
    /// </summary>
    private static readonly char[] ForbiddenSymbolsForCreateVoice = new char[] { '&', ';', '%'};
    protected bool containsForbiddenSymbols;

    /// <summary>
    /// Also keeps the answer in containsForbiddenSymbols for the record button's hint.
    /// </summary>
    protected bool ContainsForbiddenSymbols(string text)
        => containsForbiddenSymbols = !string.IsNullOrEmpty(text) && text.IndexOfAny(ForbiddenSymbolsForCreateVoice) >= 0;
    /// <summary>
    /// Language detected from the text by TrySetCurrentTextLanguage. Recording is enabled only
    /// while it equals the UI language.
    /// </summary>
    protected Language createdVoiceTextLanguage;

    protected void TrySetCurrentTextLanguage(string text, Image image)
    {
        createdVoiceTextLanguage = LanguageControl.languagecontrol.GetTextLanguage(text);

        // Any language not listed falls back to the first flag, the same one used for Russian.
        switch (createdVoiceTextLanguage)
        {
            case Language.Russian:
                image.sprite = countriesFlags[0];
                break;
            case Language.English:
                image.sprite = countriesFlags[1];
                break;
            case Language.French:
                image.sprite = countriesFlags[2];
                break;
            default:
                image.sprite = countriesFlags[0];
                break;
        }
    }

    /// <summary>
    /// Refuses, showing the fork prompt, when custom files may not be changed. The request carries
    /// one SoundType=Robot tag and the lowercased UI language. female is true for every requestType
    /// except "FactRequest". When the voice is created, the tag window opens for the new speech id.
    /// </summary>
    public virtual void RecordNewRoboVoice()
    {
        if (checkCantChangeCustomFiles)
        {
            ShowCantChangeCustomFiles(true);
            return;
        }

        Pair soundType = new Pair("SoundType", SoundType.Robot.ToString());
        var request = new CreateVoiceRequest()
        {
            text = requestTextField.text,
            tags = new List<Pair>(1) { soundType },
            language = LanguageControl.languagecontrol.Language.ToString().ToLower(),
            female = requestType != "FactRequest"
        };
        string req = JsonConvert.SerializeObject(request);

        RecordVoiceForRequestText(request.text, CREATE_VOICE_URL, req, (string speechId) => ShowCreateTagWindow(speechId, null));
    }

    /// <summary>
    /// Overload for callers that build the request themselves. It serializes their request and
    /// passes their callbacks through unchanged.
    /// </summary>
    public void RecordNewRoboVoice(CreateVoiceRequest speechRequest, System.Action<string> successCallback, System.Action onFailed)
    {
        var req = JsonConvert.SerializeObject(speechRequest);
        
        var soundType = speechRequest.tags.Find(pair => pair.Key == "SoundType");

        RecordVoiceForRequestText(speechRequest.text, CREATE_VOICE_URL, req, successCallback, onFailed);
    }

    /// <summary>
    /// Checks connectivity first; with no connection it shows an error, clears the loading flag and
    /// calls onFailed. Otherwise it hides the voice markers, shows the creating-voice warning and
    /// posts the request, parsed by ParseRoboVoiceResponse. A server error and a failed download
    /// both end in ShowErrorRoboVoice followed by onFailed.
    /// </summary>
    public void RecordVoiceForRequestText(string requestText, string url, string request, System.Action<string> successCallback, System.Action onFailed = null)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                Debug.LogError($"Speech not record. Not internet connection. Speech text: {requestText}");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"), null, 3f, true);
                LoadingProgress.isOn = false;
                onFailed?.Invoke();
                return;
            }

            LoadingProgress.isOn = true;
            ShowWarningCreateVoice(true);
            HideObjectsWhenRecordVoice();

            var apiCall = new Statistics.ApiCall<JobsPairResponse>(url, Statistics.HttpMethod.POST, request,
                    response =>
                    {
                        Debug.Log(response);
                        LoadRoboVoice(response.data, requestText, successCallback,
                            () => { ShowErrorRoboVoice($"Not create voice, respons not ok: {requestText}"); onFailed?.Invoke(); });
                    },
                    (responseObj, status) => { ShowErrorRoboVoice($"Not create voice, respons not ok: {requestText}"); onFailed?.Invoke(); });
            Statistics.statistics.SendInThreadPoolWithCustomParsing(apiCall, ParseRoboVoiceResponse);
        });
    }

    /// <summary>
    /// Waits on the server's job queue, then downloads the synthesized clip. On success it stores
    /// the voice as the current one, refreshes the buttons, records the id as a Robot speech in the
    /// user's list, and calls successCallback with the id.
    /// </summary>
    protected async void LoadRoboVoice(JobsPair responseObj, string requestText, 
        System.Action<string> successCallback, System.Action onException)
    {
        Debug.Log($"jobs: {responseObj.Jobs}");

        // Waits 500 ms per queued job while showing a countdown message. For example, Jobs = 3
        // waits about 1.5 s, and Jobs = 0 skips straight to the download.
        for (int count = responseObj.Jobs; count > 0; count--)
        {
            LoadingProgress.instance.RedProgramMessageShow($"{StringExtension.GetLocalization("interface_label_760")} {count+1}", null, 3f, false);
            await UniRx.Async.UniTask.Delay(500);
        }

        LoadingProgress.instance.CloseMessage();
        
        string speechId;

        try
        {
            // A key with no extension gets ".mp3" added, so "abc" becomes "abc.mp3", while
            // "abc.wav" is kept as it is.
            speechId = string.IsNullOrEmpty(PictureRepository.GetExtension(responseObj.Key))
                    ? responseObj.Key + ".mp3" : responseObj.Key;

            string responseUrlLink = responseObj.Value;

            // Downloads from the returned link under speechId for the UI language. Download
            // failures go to onException, the same callback the catch below uses.
            SoundResourceLoader.Instance.DownloadCustomClip(responseUrlLink, speechId,
                LanguageControl.languagecontrol.Language,
                () =>
                {
                    SetCreateSpeechId(speechId, requestText);
                    SetStateSoundsButs();
                    LoadingProgress.isOn = false;
                    ShowWarningCreateVoice(false);

                    PlayerSettings.AddUserSpeech(new Pair(speechId, SoundType.Robot.ToString()));

                    successCallback?.Invoke(speechId);
                }, onException, requestText, 10);
        }
        catch (System.Exception exception)
        {
            Debug.LogError($"Not record voice for request. Error: {exception}");
            onException.Invoke();
        }
    }

    /// <summary>
    /// The user sees a generic error message; the detailed text goes only to the log. Loading and
    /// the creating-voice warning are cleared.
    /// </summary>
    protected void ShowErrorRoboVoice(string logError)
    {
        Debug.LogError(logError);
        LoadingProgress.instance.RedProgramMessageShow("common_caption_44", null, 3f, true);
        LoadingProgress.isOn = false;
        ShowWarningCreateVoice(false);
    }

    /// <summary>
    /// The server returns a bare JobsPair, so it is wrapped in the response type that the ApiCall
    /// expects.
    /// </summary>
    protected virtual JobsPairResponse ParseRoboVoiceResponse(string response)
    {
        return new JobsPairResponse(JsonConvert.DeserializeObject<JobsPair>(response));
    }

    /// <summary>
    /// Rebuilds the voice UI from the shared state. Recording needs text within the limits, the
    /// detected language equal to the UI language, either no voice or text changed since synthesis,
    /// and no forbidden symbols. The forbidden-symbol check also refreshes containsForbiddenSymbols
    /// for the hint.
    /// </summary>
    public virtual void SetStateSoundsButs()
    {
        var notFound = string.IsNullOrEmpty(createSpeechId);

        recordVoiceButton.interactable = CheckRequestIdIntoLimits
                    && createdVoiceTextLanguage == LanguageControl.languagecontrol.Language && (notFound || createSpeechText != requestTextField.text)
                    && !ContainsForbiddenSymbols(requestTextField.text);
        playVoiceRequestText.interactable = !notFound;
        // The microphone marker shows for a voice with empty text or a ".wav" id, for example
        // "rec.wav".
        ShowMicroMarkerVoice(!notFound && (string.IsNullOrEmpty(createSpeechText) || PictureRepository.GetExtension(createSpeechId) == ".wav"));
        // Reads the marker set on the previous line, so a voice shows the robot marker only when
        // it is not shown as a microphone recording.
        ShowRoboMarkerVoice(!notFound && !currentVoiceMicroMarker.activeSelf);
        ShowClearCurrentVoiceButton(!notFound);
        ShowStopCustomClipButton(false);
    }

    protected virtual void ShowStopCustomClipButton(bool show)
    {
        stopCustomClip.SetActive(show);
        playVoiceRequestText.gameObject.SetActive(!show);
    }

    protected void ShowClearCurrentVoiceButton(bool show) => clearCurrentVoice.gameObject.SetActive(show);
    protected void ShowRoboMarkerVoice(bool show) => currentVoiceRoboMarker.SetActive(show);
    protected void ShowMicroMarkerVoice(bool show)=> currentVoiceMicroMarker.SetActive(show);

    /// <summary>
    /// Hides the voice indicators while a new voice is being created; SetStateSoundsButs restores
    /// them afterwards.
    /// </summary>
    public virtual void HideObjectsWhenRecordVoice()
    {
        ShowClearCurrentVoiceButton(false);
        ShowRoboMarkerVoice(false);
        ShowMicroMarkerVoice(false);
    }

    protected virtual void SetCreateSpeechId(string speechId, string speech)
    {
        createSpeechId = speechId;
        createSpeechText = speech;
    }

    /// <summary>
    /// With no voice attached, it reports completion at once with true. Otherwise it silences NPCs
    /// and sounds, shows the stop button, and adds a handler that unmutes music and restores the
    /// play button after playback.
    /// </summary>
    public virtual void PlayCustomSpeech(System.Action<bool> afterPlayFact)
    {
        if (string.IsNullOrEmpty(createSpeechId))
        {
            afterPlayFact?.Invoke(true);
            return;
        }

        ShowStopCustomClipButton(true);
        QuestController.ShutUpEveryoneNPC();
        CardsMainControl.instance.SilentMuteSounds();

        // += combines this handler with the caller's callback; when that callback was null, the
        // combined delegate is just this handler.
        afterPlayFact += fullListening =>
        {
            CardsMainControl.instance.SilentUnMuteMusic();
            ShowStopCustomClipButton(false);
        };
        SpeechCashe.speechCashe.Play(createSpeechId, null, afterPlayFact);
    }

    public void PlayCustomSpeech() => PlayCustomSpeech(null);
    public void StopCustomSpeech()
    {
        SpeechCashe.speechCashe.Stop();
        ShowStopCustomClipButton(false);
    }

    /// <summary>
    /// Clearing also refreshes the lesson buttons, since completeness can depend on the voice
    /// alone.
    /// </summary>
    public virtual void ClearCurrentVoice()
    {
        SetCreateSpeechId("", "");
        SetStateSoundsButs();
        SetInteractableLessonBut();
    }

    protected virtual void ShowWarningCreateVoice(bool show) => warningCreateVoice.SetActive(show);

    /// <summary>
    /// Pre-fills the field with the tag already stored for id, or leaves it empty. The save handler
    /// writes the tag, then HideCreateTagWindow removes all listeners before onClickCallback runs.
    /// </summary>
    public void ShowCreateTagWindow(string id, System.Action onClickCallback = null)
    {
        createTagWindow.SetActive(true);
        var (dataExists, markup) = CustomMarkup.Instance.TryGetData(id);
        createTagField.text = dataExists ? markup.GetTag() : string.Empty;
        saveCreatedTag.onClick.AddListener(() =>
        {
            ClickSound();
            CustomMarkup.Instance.SetTag(id, createTagField.text);
            HideCreateTagWindow();
            onClickCallback?.Invoke();
        });
    }

    protected void HideCreateTagWindow()
    {
        createTagWindow.SetActive(false);
        saveCreatedTag.onClick.RemoveAllListeners();
    }

    protected void RequestTextRemoveMultiplyWhiteSpaces() => requestTextField.text = requestTextField.text.RemoveMultiplyWhiteSpaces();
    /// <summary>
    /// Relinking when editing ends refreshes the lesson buttons and the tooltip hints for the final
    /// text.
    /// </summary>
    public virtual void EndEditText() => LinkLessonGUI();

    /// <summary>
    /// When the text exceeds the maximum, shows the limit message and drops the last character. For
    /// example, a maximum of 100 and 101 characters leaves 100. Only one character is removed per
    /// call. Language detection then runs on the trimmed text.
    /// </summary>
    public virtual void RequestTextChanged()
    {
        SetInteractableLessonBut();

        if (!CheckMaxQuantitySymbols)
        {
            string maxSymbolsText = LanguageControl.languagecontrol.GetbyIndex(MAX_QUANTITY_SYMBOLS_TEXT) + " "
                + maxQuantitySymbols.ToString() + " " + LanguageControl.languagecontrol.GetbyIndex(SYMBOLS_TEXT);
            LoadingProgress.instance.RedProgramMessageShow(maxSymbolsText, null, 2, false);
            FieldTextBeyondLimitCorrect(requestTextField);
        }
        TrySetCurrentTextLanguage(requestTextField.text, countryImage);
    }

    protected virtual void SetTextToolTipsButtons()
    {
        toolTipsButtons.ForEach(toolTip => toolTip.SetDisableText( () => DisableButtonsText));
        recordVoiceToolTip.SetDisableText(() => DisableRecordButtonText);
    }

    /// <summary>
    /// Callers use this only when the text is longer than the maximum, so it is non-empty here.
    /// </summary>
    protected void FieldTextBeyondLimitCorrect(InputField field)
        => field.text = field.text.Substring(0, field.text.Length - 1);

    public virtual void SetInteractableLessonBut()
        => LessonManageGUIController.Instance.GUIByType(requestType).SetInteractableButtons();


    public void ShowCantChangeCustomFiles(bool show)
        => warningCantChangeRequest.SetActive(show);

    /// <summary>
    /// Hides the cannot-change warning, then forks the current lesson so it can be edited.
    /// </summary>
    public void ForkAlienLesson()
    {
        ShowCantChangeCustomFiles(false);
        CardsAppLessonsController.Instance.ForkCurrentLesson();
    }

    /// <summary>
    /// Moderators never get the fork button; every other user does.
    /// </summary>
    protected virtual void ShowForkAlienLesson() 
        => forkAlienLessonButton.SetActive(!OfflineLicenseController.IsUserModerator);

    public virtual void ShowPicturesView()
    {
        AudioManager.ClickSound();
        QuestController.ShutUpEveryoneNPC();
        picturesView.ShowViewWindow(true);
        SetUpPicturesView();
    }

    /// <summary>
    /// Inside a folder, closing goes up a level and rebuilds the list rather than closing the
    /// window.
    /// </summary>
    public virtual void HidePicturesView()
    {
        if (picturesView.IsInsideFolder)
        {
            picturesView.CloseFolder(SetUpPicturesView);
            return;
        }

        picturesView.ShowViewWindow(false);
        FinishSearchPictures();
    }

    public void OnClickAddElement() => elementsLibraryPicturesManager.Show();
    public void OnClickHideElementAddWindow() => elementsLibraryPicturesManager.Hide();

    public virtual void SetUpPicturesView()
        => SetUpPicturesByInputList(null, null);

    /// <summary>
    /// Inside a folder, this reopens that folder; otherwise it rebuilds the full list.
    /// </summary>
    public void RebuildPicturesView()
    {
        if (picturesView.IsInsideFolder)
        {
            picturesView.OpenFolder(picturesView.CurrentFolder);
            return;
        }

        SetUpPicturesByInputList(null, null);
    }

    /// <summary>
    /// Does nothing while the view is hidden. A null pictures argument lists every available image;
    /// otherwise it keeps only the given ids that are also available, such as search results. Both
    /// lists are sorted by favourite value, highest first. Folders go in front when enabled, and
    /// the view leaves any open folder.
    /// </summary>
    public void SetUpPicturesByInputList(IEnumerable<string> pictures, List<FolderEntity> folders)
    {
        if (!picturesView.gameObject.activeSelf) return;

        var availableImages = GetAvailableImages();
        List<object> list = pictures == null ? availableImages.OrderByDescending(pic => CustomMarkup.Instance.GetFavourites(pic)).Cast<object>().ToList()
            : pictures.Where(image => availableImages.Contains(image)).OrderByDescending(pic => CustomMarkup.Instance.GetFavourites(pic)).Cast<object>().ToList();

        if (customFilesSettings.ShowFolders) list = AddFolders(list, folders);
        picturesView.ExitFromFolders();
        picturesView.DataElements = list;
    }

    protected abstract HashSet<string> GetAvailableImages();

    /// <summary>
    /// With null folders, all root folders, sorted by favourite value with the highest first, come
    /// before the items. An empty folder list adds nothing. Otherwise the given folders come first
    /// in the order given. Union drops duplicates.
    /// </summary>
    private List<object> AddFolders(List<object> list, List<FolderEntity> folders)
    {
        if (folders == null) return LibraryFoldersImageController.IFolderController.GetAllRootFolders().OrderByDescending(folder => CustomMarkup.Instance.GetFavourites(folder.ID)).Union(list).ToList();
        if (folders.Count == 0) return list;

        List<FolderEntity> rootFolders = new List<FolderEntity>(folders);
        var ordered = rootFolders.OrderBy(folder => CustomMarkup.Instance.GetFavourites(folder.ID));

        return new List<object>().Union(rootFolders).Union(list).ToList();
    }

    /// <summary>
    /// Inserts at index 1, after the first entry, so the list needs at least one element.
    /// </summary>
    public void AddCustomPictureToView(string picture)
    {
        List<object> list = picturesView.DataElements;
        list.Insert(1, picture);
        picturesView.DataElements = list;
    }

    public void HideWarningDeleteMessage()
        => warningDeleteFile.SetActive(false);

    /// <summary>
    /// Removes earlier listeners so that the confirm button runs only the latest delete action.
    /// </summary>
    private void ShowWarningDeleteMessage(string id, System.Action onClickDelete)
    {
        warningDeleteFile.SetActive(true);
        warningDeleteText.text = LanguageControl.languagecontrol.GetbyIndex(DELETE_FILE) + " «" + id + "»";
        confirmDeleteFile.onClick.RemoveAllListeners();
        confirmDeleteFile.onClick.AddListener(() =>
        {
            HideWarningDeleteMessage();
            onClickDelete();
        });
    }

    /// <summary>
    /// Pictures use the library manager's delete dialog with the current folder id; speeches use
    /// this class's own warning.
    /// </summary>
    public void ShowWarningPictureDeleteMessage(string id) => elementsLibraryPicturesManager.ShowFileDeleteWaringWindow(id, picturesView.CurrentFolder?.ID, () => DeletePicture(id));
    public void ShowWarningSpeechDeleteMessage(string id) => ShowWarningDeleteMessage(id, () => DeleteCustomSpeech(id));

    public void HideLessonsContainsDeletedFile() => lessonsContainsDeleteFile.gameObject.SetActive(false);

    public void ShowLessonsContainsDeletedFile(List<LessonResponseData> lessons)
    {
        lessonsContainsDeleteFile.gameObject.SetActive(true);
        lessonsContainsDeleteFile.DataElements = lessons.Cast<object>().ToList();
    }

    /// <summary>
    /// Refuses while the current lesson uses the picture, listing that lesson instead. Otherwise it
    /// checks connectivity and posts the delete. On success it removes the local copy and the
    /// folder entries, then searches again. An "entityNotFound" reply retries with the unfiltered
    /// filename when one exists.
    /// </summary>
    public void DeletePicture(string picture)
    {
        if (HasLessonCurrentInElement(picture))
        {
            var lessonDatas = new List<LessonResponseData>(1) { CardsAppLessonsController.Instance.CurrentLessonResponseData };
            ShowLessonsContainsDeletedFile(lessonDatas);
            return;
        }

        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                Debug.LogError($"File not delete. Not internet connection. File: {picture}");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"), null, 3f, true);
                LoadingProgress.isOn = false;
                return;
            }

            string deleteFileLink = JsonUtility.ToJson(new ValueContainer { value = picture });
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPoolWithCustomParsing(
                new Statistics.ApiCall<ArrayLessonResponse>(DELETE_CUSTOM_FILE, Statistics.HttpMethod.POST, deleteFileLink,
                    response =>
                    {
                        LoadingProgress.isOn = false;
                        Debug.Log($"Success delete file: {picture}");
                        LoadingProgress.instance.GreenProgramMessageShow(SUCCESS_DELETE_FILE, 3f, true);
                        
                        File.Delete(PictureRepository.Instance.PathToCustomFile(PictureRepository.FilterPictureFilename(picture))); //удаляем с устройства к которое было загружено

                        LibraryFoldersImageController.IFolderController.DeleteData(picture);
                        searchPictures.Search();
                    },
                    (responseObj, status) =>
                    {
                        LoadingProgress.isOn = false;
                        // Only a correctly parsed response reaches the detail checks; any other
                        // status is shown as the server being unreachable.
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }

                        if (responseObj.details == "entityNotFound")
                        {
                            var previewFilename = PictureRepository.TryUnFilterPictureFilename(picture);
                            if (!string.IsNullOrEmpty(previewFilename))
                            {
                                DeletePicture(previewFilename); return;
                            }
                        }

                        LoadingProgress.isOn = false;

                        // A non-empty data list names the lessons still using the file; otherwise
                        // the server's details become the error message.
                        if (responseObj.data.Count > 0)
                            ShowLessonsContainsDeletedFile(responseObj.data);
                        else
                        {
                            Debug.LogError($"Not delete file: {picture} details: {LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details))}");
                            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details), null, 3f, true);
                        }
                    }), res => new ArrayLessonResponse((JObject)JsonConvert.DeserializeObject(res)));
        });
    }

    /// <summary>
    /// Returns false when there is no lessons controller. Otherwise it is true when any object in
    /// the current lesson lists the picture among its custom images.
    /// </summary>
    private bool HasLessonCurrentInElement(string picture)
    {
        var currentController = CardsAppLessonsController.Instance;
        if (currentController == null) return false;
        return currentController.CurrentLesson.ObjectsInLesson.Find(data => data.customImages.Contains(picture)) != null;
    }

    /// <summary>
    /// Takes the clips on disk and drops the one attached now, then filters by the settings. With
    /// both enabled it returns all; with neither, an empty list. Robot-only keeps clips whose id
    /// appears inside a Robot-typed user speech key, so "abc" matches key "abc.mp3".
    /// Microphone-only keeps all the rest.
    /// </summary>
    protected List<string> GetAvailableCustomSpeeches()
    {
        var localSpeeches = SoundResourceLoader.Instance.GetCustomSpeechesInHdd();
        var userSpeeches = PlayerSettings.GetUsersSpeeches();

        bool showRobo = customFilesSettings.ShowRoboSpeeches;
        bool showMicro = customFilesSettings.ShowMicroSpeeches;
        bool allShow = showRobo && showMicro;

        if (!(showRobo || showMicro)) return new List<string>();
        localSpeeches.Remove(createSpeechId);

        if (allShow) return localSpeeches.ToList();
        else if (showRobo)
        {
            return localSpeeches.Where(
                                speech => userSpeeches.Any(
                                    element => element.Key.Contains(speech) && element.Value == SoundType.Robot.ToString())).ToList();
        }
        else
        {
            return localSpeeches.Where(
                                speech => !userSpeeches.Any(
                                    element => element.Key.Contains(speech) && element.Value == SoundType.Robot.ToString())).ToList();
        }
    }

    public virtual void SetUpCustomSpeechesView() => SetUpSpeechesByInputList(null);
    /// <summary>
    /// Same rules as the picture list: null lists all available speeches; otherwise it keeps only
    /// the given ids that are available, and sorts them by favourite value.
    /// </summary>
    public void SetUpSpeechesByInputList(IEnumerable<string> speeches)
    {
        if (!customSpeechesView.gameObject.activeSelf) return;
        var availableSpeeches = GetAvailableCustomSpeeches();
        customSpeechesView.DataElements = speeches == null ? availableSpeeches.OrderByDescending(pic => CustomMarkup.Instance.GetFavourites(pic)).Cast<object>().ToList()
            : speeches.Where(image => availableSpeeches.Contains(image)).OrderByDescending(pic => CustomMarkup.Instance.GetFavourites(pic)).Cast<object>().ToList();
    }
    public void FinishSearchSpeeches() => searchSpeeches.FinishSearch();

    public virtual void ShowCustomSpeechesView()
    {
        AudioManager.ClickSound();
        QuestController.ShutUpEveryoneNPC();
        customSpeechesView.ShowViewWindow(true);
        SetUpCustomSpeechesView();
    }

    public virtual void HideCustomSpeechesView()
    {
        customSpeechesView.ShowViewWindow(false);
        FinishSearchSpeeches();
    }

    /// <summary>
    /// A microphone clip gets empty text, so it is treated as recorded. A robot clip gets its own
    /// id as its text, so the robot marker shows.
    /// </summary>
    public void SetCustomSpeechFromLibrary(string speech, bool microSpeech)
    {
        SetCreateSpeechId(speech, microSpeech ? "" : speech);
        SetStateSoundsButs();
        SetInteractableLessonBut();
    }

    /// <summary>
    /// Refuses while the current lesson uses the clip, whether the lesson stores it with or without
    /// its extension. On success it refreshes the search and removes the clip from the user's
    /// speech list.
    /// </summary>
    public void DeleteCustomSpeech(string id)
    {
        var soundsInLesson = CardsAppLessonsController.Instance.CurrentLesson.CustomSoundsInLesson.ToArray();

        if (soundsInLesson.Contains(id) || soundsInLesson.Contains(PictureRepository.RemoveExtension(id)))
        {
            LoadingProgress.instance.RedProgramMessageShow(FAILED_DELETE_SOUND_USED_IN_CUR_LESSON, null, 3f, true);
            return;
        }

        LoadingProgress.isOn = true;
        SoundResourceLoader.Instance.DeleteCustomClip(id, () =>
        {
            LoadingProgress.instance.GreenProgramMessageShow(SUCCESS_DELETE_FILE, 3f, true);
            searchSpeeches.Search(); PlayerSettings.RemoveUserSpeech(id);
        },
        resObj =>
        {
            LoadingProgress.isOn = false;
            // A non-empty data list names the lessons still using the clip; otherwise the details
            // become the error shown.
            if (resObj.data.Count > 0)
                ShowLessonsContainsDeletedFile(resObj.data);
            else
            {
                Debug.LogError($"Not delete file: {id} details: {LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(resObj.details))}");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(resObj.details), null, 3f, true);
            }
        });
    }

    public void FinishSearchPictures() => searchPictures.FinishSearch();

    protected virtual string FileNameAfterFilter(string filename, bool createDateName)
    => createDateName ? FileExplorerManager.CreateDateFilename(filename) : filename;

    /// <summary>
    /// Uploads the bytes with SendResource and reports progress to loadingGUI. On failure it clears
    /// loading, shows the server-unreachable message and calls onException. On success it only
    /// calls onResponse, which must clear loading itself.
    /// </summary>
    protected void SendCustomFileToServer(string url, string filePath, byte[] bytes, System.Action onResponse, System.Action onException)
    {
        LoadingProgress.isOn = true;

        var apiCall = new Statistics.ApiCall<BaseResponse>(url, Statistics.HttpMethod.SendResource, bytes,
            resp => onResponse(),
            (responseObj, status) =>
            {
                LoadingProgress.isOn = false;
                LoadingProgress.instance.ShowServerUnreachable();
                onException();
            }, position => loadingGUI.SetLoadingInfo(position), filePath);

        Statistics.statistics.SendInThreadPool(apiCall);
    }

    /// <summary>
    /// Asks the server for an upload link with PUT. Both no connection and a server error call
    /// successCallback with null, so callers must handle null. The given parser turns the raw reply
    /// into the link object, which is wrapped as an OK response.
    /// </summary>
    protected void GetPathForRecordCustomFile(string imageName, string url, string request,
        System.Action<CreateCustomFileLinkResponse> successCallback, System.Func<string, CreateCustomFileLinkResponse> parseResponse)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                Debug.LogError($"Not internet connection. Not create custom image link: {imageName}");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"), null, 3f, true);
                LoadingProgress.isOn = false;
                successCallback(null);
                return;
            }

            LoadingProgress.isOn = true;

            var apiCall = new Statistics.ApiCall<BaseResponse<CreateCustomFileLinkResponse>>(url, Statistics.HttpMethod.PUT, request,
                    response =>
                    {
                        LoadingProgress.isOn = false;
                        successCallback(response.data);
                    },
                    (responseObj, status) =>
                    {
                        LoadingProgress.isOn = false;
                        Debug.LogError($"Not create custom image link: {imageName}");
                        successCallback(null);
                    });
            Statistics.statistics.SendInThreadPoolWithCustomParsing(apiCall, resp =>
            {
                return BaseResponse<CreateCustomFileLinkResponse>.WrapOk(parseResponse(resp));
            });
        });
    }

    /// <summary>
    /// Creates the folder inside the current one, if any, then reopens that folder or rebuilds the
    /// root list so the new folder appears.
    /// </summary>
    public void OnClickCreateFolder()
    {
        var folderSnapshot = elementsLibraryPicturesManager.GetFolderSnapshot();
        LibraryFoldersImageController.IFolderController.CreateCustomFolder(folderSnapshot, picturesView.CurrentFolder);
        elementsLibraryPicturesManager.Hide();

        if (picturesView.CurrentFolder != null)
        {
            picturesView.OpenFolder(picturesView.CurrentFolder);
            return;
        }

        SetUpPicturesView();
    }

    public void OnClickChooseFolderLogo()
        => FileExplorerManager.Instance.ShowSystemFolderExplorerInDefaultDir((str, bytes, correctSize) => UpLooadFolderLogo(str, bytes, correctSize, true), FileExplorerManager.SystemExplorerSettings.OnlyImages);

    /// <summary>
    /// Follows the same flow as UpLoadPicture, but the saved image becomes the new folder's logo.
    /// Oversized files open the dialog with saving disabled and nothing uploaded.
    /// </summary>
    private void UpLooadFolderLogo(string filePath, byte[] bytes, bool correctFileSize, bool needFilterFilename)
    {
        if (!correctFileSize)
        {
            ShowSaveCustomImageWarning(Path.GetFileName(filePath), filePath, false, null, false);
            return;
        }
        CreatePathForUpLoadImage(filePath, bytes, OnSuccesCreatePathForUpLoadImage, ShowExplorer, needFilterFilename);

        // Runs only after a valid link is returned. It stores the upload step for the save button
        // and opens the dialog; nothing is sent until SaveCustomImage.
        void OnSuccesCreatePathForUpLoadImage(CreateCustomFileLinkResponse response, string fileName, string path)
        {
            saveCustomImageOnClick = () =>
            {
                byte[] fileData = cropInstrument.CurrentCropTextureData;
                PictureRepository.Instance.UpdateSpriteInCache(fileName, fileData);
                loadingGUI.StartLoading(bytes.Length, fileName);
                SendCustomFileToServer(response.uploadUrl, path, fileData, () =>
                {
                    PictureRepository.Instance.SaveCustomFileToHdd(fileName, fileData,
                        async () =>
                        {
                            elementsLibraryPicturesManager.SetFolderLogo(fileName);
                            HideSaveCustomImageWarning();
                            LoadingProgress.isOn = false;
                        });
                    loadingGUI.FinishLoading();
                }, () => loadingGUI.FinishLoading());
            };

            ShowSaveCustomImageWarning(fileName, path, response.overrides, bytes, true);
        }
    }

    /// <summary>
    /// Lowercases the extension, optionally renames the file through FileNameAfterFilter, and
    /// requests a link for that name. A reply without both uploadUrl and url counts as failure and
    /// calls failedCallback.
    /// </summary>
    public void CreatePathForUpLoadImage(string filePath, byte[] bytes,
        System.Action<CreateCustomFileLinkResponse, string, string> successCallback, System.Action failedCallback, bool needFilterFilename)
    {
        var path = PictureRepository.ChangeExtensionToLower(filePath);
        string fileName = FileNameAfterFilter(Path.GetFileName(path), needFilterFilename);

        GetPathForRecordCustomFile(fileName, CREATE_LINK_FOR_CUSTOM_IMAGE, JsonUtility.ToJson(new ValueContainer { value = fileName }),
            (CreateCustomFileLinkResponse response) =>
            {
                if (response != null && !string.IsNullOrEmpty(response.uploadUrl) && !string.IsNullOrEmpty(response.url))
                {
                    successCallback(response, fileName, path);
                }
                else
                {
                    failedCallback?.Invoke();
                }
            }, JsonUtility.FromJson<CreateCustomFileLinkResponse>);
    }

    /// <summary>
    /// Videos upload their original bytes. Images upload the cropped bytes, after updating the
    /// sprite cache. Once saved on disk, the my-images or my-videos filter is switched on so the
    /// new file is visible. Inside a folder, the file is added there.
    /// </summary>
    public virtual void UpLoadPicture(string filePath, byte[] bytes, bool correctFileSize, bool needFilterFilename = true)
    {
        if (!correctFileSize)
        {
            ShowSaveCustomImageWarning(Path.GetFileName(filePath), filePath, false, null, false);
            return;
        }
        CreatePathForUpLoadImage(filePath, bytes, OnSuccesCreatePathForUpLoadImage, ShowExplorer, needFilterFilename);

        void OnSuccesCreatePathForUpLoadImage(CreateCustomFileLinkResponse response, string fileName, string path)
        {
            saveCustomImageOnClick = () =>
            {
                bool isVideo = FileExplorerManager.IsVideoFile(fileName);
                byte[] fileData = isVideo ? bytes : cropInstrument.CurrentCropTextureData;
                if (!isVideo) PictureRepository.Instance.UpdateSpriteInCache(fileName, fileData);
                // Progress is sized from the original bytes even when the cropped image data is
                // sent.
                loadingGUI.StartLoading(bytes.Length, fileName);

                SendCustomFileToServer(response.uploadUrl, path, fileData, () =>
                {
                    PictureRepository.Instance.SaveCustomFileToHdd(fileName, fileData,
                        () =>
                        {
                            if (!customFilesSettings.ShowMyImages && !isVideo)
                                customFilesSettings.ChangeMyImagesActivation(true);

                            if (!customFilesSettings.ShowMyVideos && isVideo)
                                customFilesSettings.ChangeMyVideosActivation(true);

                            if (picturesView.IsInsideFolder)
                            {
                                picturesView.CurrentFolder.AddData(fileName);
                                picturesView.OpenFolder(picturesView.CurrentFolder);
                            }
                            else SetUpPicturesView();

                            HideSaveCustomImageWarning();
                            LoadingProgress.isOn = false;
                        });
                    loadingGUI.FinishLoading();
                }, () => loadingGUI.FinishLoading());
            };

            ShowSaveCustomImageWarning(fileName, path, response.overrides, bytes, true);
        }
    }

    /// <summary>
    /// File names longer than MAX_FILENAME_SIZE are shortened in the save dialog.
    /// </summary>
    protected const string INVALID_FILENAME = "interface_label_801";
    protected const int MAX_FILENAME_SIZE = 50;
    /// <summary>
    /// Set by the upload flows just before the save dialog opens; it stays null until the first
    /// link request succeeds.
    /// </summary>
    protected System.Action saveCustomImageOnClick;

    public void SaveCustomImage() => saveCustomImageOnClick.Invoke();
    protected void SetActiveBlockedWindow(bool active) => blockedWindow.SetActive(active);
    protected void SetActiveBeforeSaveCustomImage(bool active) => beforeSaveCustomPicture.SetActive(active);


    /// <summary>
    /// Opens the save dialog. Oversized files disable both save buttons and show the size warning.
    /// Images go into the crop tool, or a blank one when oversized. For videos it waits until no
    /// other first-frame extraction runs, sets the flag, then builds a preview;
    /// SetWarningSaveVideoImage receives the result.
    /// </summary>
    public virtual async void ShowSaveCustomImageWarning(string fileName, string filePath, bool overrideFile, byte[] fileBytes, bool correctFileSize)
    {
        SetActiveBeforeSaveCustomImage(true);
        saveCustomFileBut.interactable = correctFileSize;
        saveCustomVideoBut.interactable = correctFileSize;
        warningAboutBigFile.SetActive(!correctFileSize);
        saveButsTexts.ForEach(text => text.text = LanguageControl.languagecontrol.GetbyIndex(overrideFile ? OVERRIDE_FILE : "interface_label_16"));
        SetFileNameText(fileName);

        if (!FileExplorerManager.IsVideoFile(fileName))
        {
            cropInstrument.ShowCropInstrument(true);
            if (correctFileSize)
                cropInstrument.SetImageForCrop(fileBytes);
            else
                cropInstrument.SetNullImageForCrop();

            videoImageWarningSave.gameObject.SetActive(false);
            saveCustomFileBut.gameObject.SetActive(true);
            saveCustomVideoBut.gameObject.SetActive(false);
            saveCustomImageMain.text = LanguageControl.languagecontrol.GetbyIndex(SAVE_CUSTOM_IMAGE);
            saveImageToolTip.enabled = true;
        }
        else
        {
            cropInstrument.ShowCropInstrument(false);
            videoImageWarningSave.gameObject.SetActive(true);
            saveCustomFileBut.gameObject.SetActive(false);
            saveCustomVideoBut.gameObject.SetActive(true);
            saveCustomImageMain.text = LanguageControl.languagecontrol.GetbyIndex(overrideFile ? OVERRIDE_CUSTOM_VIDEO : SAVE_CUSTOM_VIDEO);
            saveImageToolTip.enabled = false;
            if (correctFileSize)
            {
                await WaitUnBlockedPlayer();
                ProcessExtractFirstFrame = true;
                VideoPlayerUtility.CreateVideoPreview(VideoMediaPlayer, filePath, SetWarningSaveVideoImage);
            }
            else
                SetWarningSaveVideoImage(null, string.Empty);
        }
    }

    public async UniRx.Async.UniTask WaitUnBlockedPlayer()
        => await WaitExtractFirstFrameExecutor.WaitUnBlockedPlayer(() => ProcessExtractFirstFrame);

    /// <summary>
    /// Names over 50 characters show their first 50 plus "...", with the full name in the tooltip.
    /// A 60-character name shows 50 characters, and a 50-character name shows unchanged.
    /// </summary>
    private void SetFileNameText(string fullFileName)
    {
        string fileName = fullFileName;
        if (fileName.Length > MAX_FILENAME_SIZE)
        {
            saveFileToolTip.enabled = true;
            fileName = new string(fileName.ToCharArray().SubArray(0, MAX_FILENAME_SIZE)) + "...";
            saveFileToolTip.SetCardNameToToolTip($"«{fullFileName}»");
        }
        else
        {
            saveFileToolTip.enabled = false;
        }

        saveFileName.text = $"«{fileName}»";
    }

    public virtual void HideSaveCustomImageWarning() => SetActiveBeforeSaveCustomImage(false);

    /// <summary>
    /// Ends the extraction. Any error text shows a single localized message and disables saving the
    /// video; an empty error enables it.
    /// </summary>
    protected void SetWarningSaveVideoImage(Sprite sprite, string error)
    {
        ProcessExtractFirstFrame = false;
        videoImageWarningSave.sprite = sprite;
        bool showError = !string.IsNullOrEmpty(error);
        videoErrorText.text = showError ? VIDEO_NOT_SUPPORT_ERROR.GetLocalization() : "";
        saveCustomVideoBut.interactable = !showError;
    }

    public virtual void PlayBigVideo(string videoPath, string fileName, List<string> playList, System.Action afterPlayVideo)
    {
        videoPlayerGUI.SetAndShowVideo(videoPath, fileName, playList, afterPlayVideo);
    }

    public void StopBigVideo() => videoPlayerGUI.HideVideoWindow();


    /// <summary>
    /// After the element is removed from the lesson, recomputes its position, relinks the lesson
    /// GUI and shows or hides the lesson-management UI.
    /// </summary>
    public virtual void RemoveElementFromLessonHandler()
    {
        AfterChangeLessonRequestFromLesson();
        LinkLessonGUI();
        LessonManageGUIShow(requestPositionInLesson >= 0);
    }

    #region RequestElementsBrowser

    public GameObject BrowsingLessonElements => browsingLessonElements;
    public Button NextElement => nextLessonElement;
    public Button PrevElement => prevLessonElement;
    public int ElementPositionInLesson => requestPositionInLesson;

    /// <summary>
    /// Goes through the unsaved-changes check; the stored action hides the editor, then moves to
    /// the next or previous element.
    /// </summary>
    public bool HideCurrentElement(bool goToNext)
        => CheckIsSavedRequestAndHide(() =>
        {
            HideRequestEditor();
            if (goToNext) NextLessonOnClick();
            else PrevLessonOnClick();
        });

    #endregion

    #region RequestElementsBrowserOnClick

    public void NextLessonOnClick() => BrowseLessonElementHandler.NextLessonElement(this);
    public void PrevLessonOnClick() => BrowseLessonElementHandler.PrevLessonElement(this);

    #endregion

    #region WebCam

    public void SetWebCamActions()
    {
        webCamManager.SaveRecordingFile = UpLoadWebCamVideo;
    }

    /// <summary>
    /// Webcam recordings skip the save dialog and the filename filter; they upload right after the
    /// link is returned, then AfterUpLoadWebCamVideo refreshes the picture list.
    /// </summary>
    public void UpLoadWebCamVideo(string filePath, byte[] bytes)
    {
        LoadingProgress.isOn = true;
        CreatePathForUpLoadImage(filePath, bytes,
            (response, fileName, path) => SendCustomFileToServer(response.uploadUrl, path, bytes, () => AfterUpLoadWebCamVideo(fileName, path), () => loadingGUI.FinishLoading()),
            null, false);
    }

    protected virtual void AfterUpLoadWebCamVideo(string fileName, string filePath)
    {
        SetUpPicturesView();
        LoadingProgress.isOn = false;
    }

    #endregion

    #region Microphone

    /// <summary>
    /// Builds the JSON body for a recording's upload link from its filename, the lowercased UI
    /// language and the tags.
    /// </summary>
    protected virtual string CreateMicroUrlRequest(string fileName, List<Pair> tags)
    {
        var request = new PutSoundsContainer()
        {
            filename = fileName,
            language = LanguageControl.languagecontrol.Language.ToString().ToLower(),
            tags = tags
        };

        return JsonConvert.SerializeObject(request);
    }

    protected virtual CreateCustomFileLinkResponse ParseMicroVoiceResponse(string response)
        => JsonUtility.FromJson<CreateCustomFileLinkResponse>(response);

    protected void AndroidMicroPermissionCallback(string response)
    {
        print($"AndroidMicroPermissionCallback: {response}");
    }

    /// <summary>
    /// Lowercases the extension and adds the file to the user's speeches as Micro before the link
    /// is requested. It then uploads the bytes and calls afterSaveClip with the file name. A
    /// missing link, or a failed upload, calls onFailed.
    /// </summary>
    public void UpLoadMicroVoice(string filePath,
        byte[] bytes, string createLinkUrl, System.Action<string> afterSaveClip, System.Action onFailed = null)
    {
        var path = PictureRepository.ChangeExtensionToLower(filePath);
        string fileName = Path.GetFileName(path);
        SetActiveBlockedWindow(false);

        var tagContainer = new Pair("SoundType", SoundType.Micro.ToString());
        var tags = new List<Pair>(1) { tagContainer };

        string req = CreateMicroUrlRequest(fileName, tags);
        PlayerSettings.AddUserSpeech(new Pair(fileName, SoundType.Micro.ToString()));
        GetPathForRecordCustomFile(fileName, createLinkUrl, req, OnSuccesUpLoadMicroVoice, ParseMicroVoiceResponse);

        void OnSuccesUpLoadMicroVoice(CreateCustomFileLinkResponse response)
        {
            if (response != null && !string.IsNullOrEmpty(response.uploadUrl) && !string.IsNullOrEmpty(response.url))
            {
                LoadingProgress.isOn = true;
                ShowWarningCreateVoice(true);
                SendCustomFileToServer(response.uploadUrl, path, bytes, () => { LoadingProgress.isOn = false; ShowWarningCreateVoice(false); afterSaveClip(fileName); },
                    () => { ShowWarningCreateVoice(false); onFailed?.Invoke(); });
            }
            else
            {
                Debug.LogError($"Not record microphone for request. Response: {response}");

                onFailed?.Invoke();
                LoadingProgress.isOn = false;
                ShowWarningCreateVoice(false);
                LoadingProgress.instance.RedProgramMessageShow("common_caption_44", null, 3f, true);
            }
        }
    }

    /// <summary>
    /// Empty text marks a microphone voice, which makes createRequestId append
    /// MICRO_VOICE_CREATING_MARKER.
    /// </summary>
    protected void AfterSaveMicroVoice(string fileName)
    {
        SetCreateSpeechId(fileName, "");
        SetStateSoundsButs();
    }

    /// <summary>
    /// Also refreshes the lesson buttons and opens the tag window for the new recording.
    /// </summary>
    protected void AfterSaveMicroVoiceEditor(string fileName)
    {
        AfterSaveMicroVoice(fileName);
        SetInteractableLessonBut();
        ShowCreateTagWindow(fileName, null);
    }

    /// <summary>
    /// Each finished recording is uploaded through CREATE_LINK_FOR_CUSTOM_SOUND and then attached
    /// as this element's voice.
    /// </summary>
    public virtual void SetMicroActions()
    {
        microphoneRecorder.SaveRecordingFile = (string filePath, byte[] bytes)
            => UpLoadMicroVoice(filePath, bytes, CREATE_LINK_FOR_CUSTOM_SOUND, AfterSaveMicroVoiceEditor);
    }

    #endregion
}
