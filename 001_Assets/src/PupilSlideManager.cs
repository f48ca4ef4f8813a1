/*
 * Runs a pupil question slide in three places: the teacher's slide editor, the pupil's slide
 * player and the teacher's window for reviewing a pupil's answer. The editor loads a slide's text,
 * voice and allowed answer types, then builds a new request from the current toggles and text when
 * it is saved. The player keeps the raw question and its voice id in fields and restores any
 * earlier answer. The pupil then types text, attaches a picture or video, or records a voice
 * before the lesson element is finished. All three places share the inherited speech id, speech
 * text and image state, so each one overwrites what the previous one set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UniRx.Async;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Слайд с вопросом ученику
/// </summary>
public class PupilSlideManager : OnePictureRequestManager<SerializablePicturesData<PupilSlideData>>
{

    #region Редактирование слайда у учителя

    /// <summary>
    /// These toggles choose which kinds of pupil answer are allowed. RequestData reads them into
    /// PupilSlideData, and SetUpSlideToggles writes them back when a slide is loaded.
    /// </summary>
    [Header("Editor Pupil slide"), SerializeField]
    private Toggle textAnswer;
    [SerializeField]
    private Toggle pictureAnswer;
    [SerializeField]
    private Toggle soundAnswer;

    #region Редактирование голоса

    [Header("Editor Voice"), SerializeField]
    protected Button slideEditorPlayVoice;
    [SerializeField]
    protected Button slideEditorRecordVoice;
    [SerializeField]
    protected Button slideEditorClearVoice;
    [SerializeField]
    protected GameObject slideEditorStopVoice;
    [SerializeField]
    protected GameObject slideEditorRoboMarker;
    [SerializeField]
    protected GameObject slideEditorMicroMarker;
    [SerializeField]
    protected GameObject slideEditorWarningCreateVoice;
    [SerializeField]
    protected Button slideEditorMicroRecord;
    /// <summary>
    /// This recorder is separate from the inherited microphoneRecorder used by the player.
    /// SetMicroActions makes it upload to the custom-sound link, so a question voice recorded in
    /// the editor is not stored as a student answer.
    /// </summary>
    [SerializeField]
    protected MicrophoneRecorder slideEditorMicrophoneRecorder;

    #endregion

    #endregion

    #region Проигрывание слайда у ученика

    #region Ответ ученика

    [Header("Player pupil slide"), SerializeField]
    private InputField pupilAnswerField;
    [SerializeField]
    private GameObject warningUnSafeAnswer;
    [SerializeField]
    private Button sendAnswer;
    [SerializeField]
    private GameObject notSendingReport;
    [SerializeField]
    private GameObject playQuestionVoiceBut;
    [SerializeField]
    private GameObject stopQuestionVoiceBut;
    [SerializeField]
    private Image countryImagePupilSlide;

    #endregion

    #region Окно детальной информации учителя

    [Header("Teacher details window"), SerializeField]
    private GameObject teacherDetailsWindow;
    [SerializeField]
    private Text teacherDetailQuestion;
    [SerializeField]
    private Text teacherDetailAnswer;
    [SerializeField]
    private SVGImage teacherDetailImage;
    [SerializeField]
    private GameObject playPupilVoice;
    [SerializeField]
    private GameObject playPupilVideo;

    #endregion

    #endregion

    #region Окно с информацией

    [Header("Information window"), SerializeField]
    private WindowInformation windowInformation;
    [SerializeField]
    private InformationWindowTextConfig needReloadTextConfig;

    #endregion

    #region Текстовые константы

    /// <summary>
    /// These are keys passed to LanguageControl.GetbyIndex, not the text that is shown.
    /// </summary>
    private const string ON_CLICK_IRA_AUDIO_HELP = "cardsapp_speech_729";
    private const string RECORD_ROBO_NOT_FOUND_TEXT = "interface_label_877";

    #endregion

    #region Переменные

    protected const int MIN_QUANTITY_SYMBOLS = 5;            //  минимальное количество символов для ответа ученика для активации кнопки ответа
    protected const int MAX_QUANTITY_SYMBOLS = 375;          //  макимальное количество символов для ответа ученика для активации кнопки ответа
    /// <summary>
    /// Set by SetupAndShowPlayerWindow. PlayQuestionVoice plays it, and
    /// ReloadEditorAfterSlidePlayer copies it back into the editor.
    /// </summary>
    private string questionVoiceId;
    /// <summary>
    /// Holds the unfiltered question string from the player, so ReloadEditorAfterSlidePlayer can
    /// run CheckMicroAndFilterRequestId on it again.
    /// </summary>
    private string questionText;

    protected override string requestType { get { return "PupilSlide"; } }
    protected override int minQuantitySymbols { get { return MIN_QUANTITY_SYMBOLS; } }
    protected override int maxQuantitySymbols { get { return MAX_QUANTITY_SYMBOLS; } }
    /// <summary>
    /// Built anew on every read from base.createRequestId, meaning the question text, and from the
    /// toggle states at that moment. The two lists of pictures are always empty, and only the
    /// sounds come from RequestSounds.
    /// </summary>
    protected override SerializablePicturesData<PupilSlideData> RequestData => new SerializablePicturesData<PupilSlideData>(base.createRequestId, requestType, "", new List<string>(), new List<string>(), RequestSounds, new PupilSlideData(textAnswer.isOn, pictureAnswer.isOn, soundAnswer.isOn));
    protected override List<string> RequestImages => new List<string>();
    protected override List<string> RequestCustomImages => new List<string>();

    #endregion

    #region Функции

    /// <summary>
    /// Собирем доступные картинки
    /// </summary>
    protected override HashSet<string> GetAvailableImages()
    {
        // The HashSet removes ids that appear in more than one source below.
        var ids = new HashSet<string>();

        // Leaves out the picture that is already selected, so it is not offered again.
        Func<string, bool> f = picture => imageData.ID != picture;

        // Свои
        if (customFilesSettings.ShowMyImages)
            ids.UnionWith(PictureRepository.Instance.GetCustomImagesOnHdd().Where(f));

        // Видео
        if (customFilesSettings.ShowMyVideos)
            ids.UnionWith(PictureRepository.Instance.GetCustomVideoOnHdd().Where(f));

        // Программные
        if (customFilesSettings.ShowProgramImages)
        {
            // Program pictures from facts and tests are added only when the setting allows program
            // images.
            ids.UnionWith(FactsController.Instance.AllPicturesInAvailableFacts.Where(f));
            ids.UnionWith(TestsRepository.Instance.AllPicturesInAvailableTests.Where(f));
        }

        return ids;
    }

    public override void SetUpEditorWindow(List<Sprite> sprites, SerializablePicturesData<PupilSlideData> data)
    {
        // A new slide (null data) starts from an empty id. CheckMicroAndFilterRequestId rewrites
        // the id by reference, and only the rewritten text goes into the editor field.
        var dataId = data == null ? "" : data._id;
        var checkMicro = CheckMicroAndFilterRequestId(ref dataId);
        SetEditorTextField(dataId);
        if (data != null)
        {
            // Only the first sound is used. A null or empty list gives an empty speech id. When
            // the check returned true, the speech text is left empty, and
            // SetStateSlideEditorSoundsButs reads that as a microphone recording.
            SetCreateSpeechId(data.sounds?.Count > 0 ? data.sounds[0] : "", checkMicro ? "" : dataId);
            SetUpSlideToggles(data.Entity.textAnswer, data.Entity.pictureAnswer, data.Entity.soundAnswer);
            EventProcessor.Instance.AddEvent(UserEventType.EventType.SeenPupilSlide, data._id);
        }
        else
        {
            // A new slide has no voice and allows all three answer types.
            ClearSpeech();
            SetUpSlideToggles(true, true, true);
        }
    }

    private void ClearSpeech()
    {
        createSpeechId = string.Empty;
        createSpeechText = string.Empty;
    }

    /// <summary>
    /// Does nothing while the editor is hidden. Otherwise it copies the question and voice that the
    /// player last stored back into the editor and refreshes the voice buttons.
    /// </summary>
    public void ReloadEditorAfterSlidePlayer()
    {
        if (!editorWindow.activeSelf) return;
        var id = questionText;
        var checkMicro = CheckMicroAndFilterRequestId(ref id);
        SetPlayerText(id);
        SetCreateSpeechId(questionVoiceId, checkMicro ? "" : id);
        SetStateSlideEditorSoundsButs();
    }

    #region Синглтон

    public static PupilSlideManager Instance { get; private set; }

    /// <summary>
    /// The first instance becomes Instance. A later instance is destroyed, unless
    /// PreloaderContent.outOfAccount is set, in which case the newest one replaces the stored
    /// instance.
    /// </summary>
    private void Awake()
    {

        if (Instance == null)
        {
            Instance = this;
            return;
        }

        if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
            return;
        }


        Instance = this;
    }

    #endregion

    /// <summary>
    /// Picks the message key. Too few symbols gives RECORD_ROBO_NOT_FOUND_TEXT. Otherwise,
    /// forbidden symbols give the blocking key. Otherwise, RECORD_FOUND_VOICE is used.
    /// </summary>
    protected override string DisableRecordButtonText => LanguageControl.languagecontrol.GetbyIndex(!CheckMinQuantitySymbols ? RECORD_ROBO_NOT_FOUND_TEXT
                                                                                    : (containsForbiddenSymbols ? FORBIDDEN_SYMBOLS_BLOCKED_CREATE_VOICE : RECORD_FOUND_VOICE));

    public override void SetupAndShowEditorWindow(List<Sprite> sprite = null, SerializablePicturesData<PupilSlideData> data = null, int lessonPosition = -1)
    {
        // The editor is shown before it is filled. A lessonPosition of -1 (the default) shows the
        // slide outside a lesson, so the lesson controls are hidden.
        ShowRequestEditor();
        SetUpEditorWindow(sprite, data);
        SetLessonPosition(lessonPosition);
        LessonManageGUIShow(lessonPosition >= 0);
        SetStateSlideEditorSoundsButs();
        BrowseLessonElementHandler.BrowsingLessonElementsShow(this);
        LinkLessonGUI();
    }

    /// <summary>
    /// Проверяем, сохранен ли текущий редактируемый запрос и скрываем окно
    /// </summary>
    protected override bool CheckIsSavedRequestAndHide(Action onClickHide)
    {                                           // если не показываем редактор запросов, то просто скрываем все
        // With no editor open there is nothing unsaved, so the caller may hide at once.
        if (!EditorShowed) return true;

        base.CheckIsSavedRequestAndHide(onClickHide);
        // The branch below alone decides the return value. Because && binds tighter than ||, the
        // warning appears when either of two things is true. The first is being outside the lesson
        // window with text typed. The second is being inside it while the current lesson lacks an
        // element equal to a freshly built RequestData.
        var elementEditMode = CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.CurrentLessonWindow;
        if (!elementEditMode && !string.IsNullOrEmpty(currentRequestText) || elementEditMode && !CardsAppLessonsController.Instance.CurrentLesson.ContainsLessonElement(RequestData))
        {
            ShowWarningUnSafeFactRequest(true);
            // Returning false keeps the editor open behind the unsaved-changes warning.
            return false;
        }
        else
        {
            HideRequestEditor();
            return true;
        }
    }

    public override void ShowRequestEditor()
    {
        RequestEditorSetActive(true);
    }

    /// <summary>
    /// Заполняем настройки ответа ученика
    /// </summary>
    private void SetUpSlideToggles(bool textAnswer, bool pictureAnswer, bool soundAnswer)
    {
        this.textAnswer.isOn = textAnswer;
        this.pictureAnswer.isOn = pictureAnswer;
        this.soundAnswer.isOn = soundAnswer;
    }

    /// <summary>
    /// Создаем робоголос
    /// </summary>
    public void RecordSlideQuestionRoboVoice()
    {
        // When custom files can't be changed, the user is told so and no voice request is sent.
        if (checkCantChangeCustomFiles)
        {
            ShowCantChangeCustomFiles(true);
            return;
        }

        // The Robot sound-type tag marks this voice as generated rather than recorded.
        var tags = new List<Pair>() { new Pair("SoundType", SoundType.Robot.ToString()) };

        var request = new CreateVoiceRequest
        {
            text = requestTextField.text,
            tags = tags,
            language = LanguageControl.languagecontrol.Language.ToString().ToLower(),
            female = requestType != "FactRequest",
        };

        var data = JsonConvert.SerializeObject(request);
        // Once the voice is created, its new speech id opens the tag window.
        RecordVoiceForRequestText(requestTextField.text, CREATE_VOICE_URL, data, speechId => ShowCreateTagWindow(speechId, null), null);
    }

    /// <summary>
    /// Настраиваем состояние кнопок записи и воспроизведения
    /// </summary>
    public virtual void SetStateSlideEditorSoundsButs()
    {
        // Recording is allowed only when all of these hold: the text is within the symbol limits,
        // the stored voice's language matches the current language, there is no voice or the text
        // has changed since the voice was made, and the text has no forbidden symbols. For
        // example, with a voice made for "Hello world" and the field unchanged, the button is off;
        // after editing to "Hello world!" it turns on.
        var isEmpty = string.IsNullOrEmpty(createSpeechId);
        slideEditorRecordVoice.interactable = CheckRequestIdIntoLimits && createdVoiceTextLanguage == LanguageControl.languagecontrol.Language
                                                && (isEmpty || createSpeechText != requestTextField.text) && !ContainsForbiddenSymbols(requestTextField.text);
        slideEditorPlayVoice.interactable = !isEmpty;

        // A voice counts as microphone-made when its speech text is empty or its file ends in
        // ".wav". The robot marker reads the microphone marker's activeSelf, so the microphone
        // marker must be set first.
        ShowSlideEditorMicroMarker(!isEmpty && (string.IsNullOrEmpty(createSpeechText) || PictureRepository.GetExtension(createSpeechId) == ".wav"));
        ShowSlideEditorRoboMarker(!isEmpty && !slideEditorMicroMarker.activeSelf);
        ShowSlideEditorClearVoice(!isEmpty);

        // The stop button is hidden on every refresh, because a refresh assumes nothing is
        // playing.
        ShowSlideEditorStopClip(false);
    }

    protected override void ShowWarningCreateVoice(bool show)
    {
        base.ShowWarningCreateVoice(show);
        slideEditorWarningCreateVoice.SetActive(show);
    }

    /// <summary>
    /// Play and stop share one place on screen, so showing one hides the other.
    /// </summary>
    protected override void ShowStopCustomClipButton(bool show)
    {
        base.ShowStopCustomClipButton(show);
        ShowSlideEditorStopClip(show);
        slideEditorPlayVoice.gameObject.SetActive(!show);
    }

    protected void ShowSlideEditorStopClip(bool show)
    {
        slideEditorStopVoice.SetActive(show);
    }

    protected void ShowSlideEditorClearVoice(bool show)
    {
        slideEditorClearVoice.gameObject.SetActive(show);
    }

    protected void ShowSlideEditorRoboMarker(bool show)
    {
        slideEditorRoboMarker.SetActive(show);
    }

    protected void ShowSlideEditorMicroMarker(bool show)
    {
        slideEditorMicroMarker.SetActive(show);
    }

    public override void HideObjectsWhenRecordVoice()
    {
        base.HideObjectsWhenRecordVoice();

        // While recording, the markers and the clear button would describe a voice that is about
        // to be replaced, so they are hidden.
        ShowSlideEditorClearVoice(false);
        ShowSlideEditorRoboMarker(false);
        ShowSlideEditorMicroMarker(false);
    }

    protected void SlideEditorMicroButInteractable(bool interact)
    {
        slideEditorMicroRecord.interactable = interact;
    }

    public void ClearSlideEditorVoice()
    {
        // Clearing both the id and the text removes the voice. Refreshing the buttons and the
        // lesson button afterwards keeps the UI in step.
        SetCreateSpeechId("", "");
        SetStateSlideEditorSoundsButs();
        SetInteractableLessonBut();
    }

    /// <summary>
    /// The limits here are 5 and 375 characters, measured on the pupil's answer field.
    /// </summary>
    protected bool CheckAnswerMinQuantitySymbols => pupilAnswerField.text.Length >= minQuantitySymbols;
    protected bool CheckAnswerMaxQuantitySymbols => pupilAnswerField.text.Length <= maxQuantitySymbols;

    /// <summary>
    /// Any one kind of answer is enough. For example, "abcd" with no voice or picture is not ready,
    /// but adding a picture makes it ready.
    /// </summary>
    private bool answerReadyToSent => CheckAnswerMinQuantitySymbols || !string.IsNullOrEmpty(createSpeechId) || !string.IsNullOrEmpty(imageData.ID);

    /// <summary>
    /// Unlike base.createRequestId, this is the pupil's answer. The microphone marker is appended
    /// when a voice exists but has no text, which is how a recorded answer is told apart later.
    /// </summary>
    protected override string createRequestId => pupilAnswerField.text + (string.IsNullOrEmpty(createSpeechText) && !string.IsNullOrEmpty(createSpeechId) ? MICRO_VOICE_CREATING_MARKER : "");

    public void ShowWebCam()
    {
        // Without permission, both callbacks receive the grant result. The first shows the reload
        // information window, the second opens the webcam, and both act only if permission was
        // granted.
        if (BaseMicrophone.HasPermissionMicro)
            webCamManager.ShowWebcam();
        else
            StartCoroutine(microphoneRecorder.RequestPermissionMicro(isGranted =>
            {
                if (!isGranted) return;
                windowInformation.Show(needReloadTextConfig);
            }, isGranted =>
            {
                if (isGranted)
                    webCamManager.ShowWebcam();
            }));
    }

    /// <summary>
    /// Сохраняем id вопроса в поле на случае, когда откроется редактор запросов
    /// </summary>
    private void SetQuestionVoiceId(string id)
    {
        questionVoiceId = id;
    }

    /// <summary>
    /// Сохраняем текст вопроса в поле на случае, когда откроется редактор запросов
    /// </summary>
    private void SetQuestionText(string text)
    {
        questionText = text;
    }

    /// <summary>
    /// Проигрываем voice из вопроса с учетом ira
    /// </summary>
    public void PlayQuestionVoice()
    {
        // Ignored while the player is hidden or the question is already playing, which is when the
        // stop button is visible.
        if (!playerWindow.activeSelf || stopQuestionVoiceBut.activeSelf) return;

        SetActiveStopQuestionVoiceBut(true);
        // Other speech and NPCs are silenced and sounds muted before playing. Music is unmuted in
        // the completion callback, whether or not the voice was heard to the end.
        SpeechCashe.speechCashe.Stop();
        QuestController.ShutUpEveryoneNPC();
        CardsMainControl.instance.SilentMuteSounds();
        SpeechCashe.speechCashe.Play(questionVoiceId, null, fullListening =>
        {
            CardsMainControl.instance.SilentUnMuteMusic();
            SetActiveStopQuestionVoiceBut(false);
        });
    }

    /// <summary>
    /// Останавливаем проигрывание вопроса ученику
    /// </summary>
    public void StopQuestionVoice()
    {
        StopCustomSpeech();
        SetActiveStopQuestionVoiceBut(false);
    }

    /// <summary>
    /// The filtered question is shown. The raw one is stored for ReloadEditorAfterSlidePlayer.
    /// </summary>
    public void SetupAndShowPlayerWindow(string question, string questionVoiceId, LessonPlayerController.CompleteElementData prevAnswer = null)
    {
        ShowRequestPlayer();
        var _question = question;
        CheckMicroAndFilterRequestId(ref _question);
        SetPlayerText(_question);
        SetQuestionText(question);

        // With no earlier answer, the picture, voice and text are all reset. Otherwise each of
        // them is restored from that answer.
        if (prevAnswer == null)
        {
            ClearImage();
            SetCreateSpeechId("", "");
            ClearAnswerText();
        }
        else
        {
            var answerText = prevAnswer.SlideTextAnswer;
            // When the flag is true, the speech text is set empty, so the restored voice counts as
            // a microphone recording.
            var checkRobo = CheckMicroAndFilterRequestId(ref answerText);
            SetImageFromPrevAnswer(prevAnswer.SlideFileAnswer);
            SetCreateSpeechId(prevAnswer.SlideSpeechAnswer, checkRobo ? "" : answerText);
            SetAnswerText(answerText);
        }

        // imageData.VideoPath was just set by ClearImage or SetImageFromPrevAnswer, so the video
        // button matches the restored answer.
        ShowPlayVideoButton(!string.IsNullOrEmpty(imageData.VideoPath));
        SendAnswerButtonInteract();
        SetActiveStopQuestionVoiceBut(false);
        SetQuestionVoiceId(questionVoiceId);

        // Without a question voice, the intro gets no callback and the play button is hidden.
        // Otherwise the intro's callback plays the voice and then shows the play button.
        if (string.IsNullOrEmpty(questionVoiceId))
        {
            LessonPlayerController.Instance.ShowPupilSlideIntro(null);
            SetActivePlayQuestionVoiceBut(false);
        }
        else
            LessonPlayerController.Instance.ShowPupilSlideIntro(() =>
            {
                PlayQuestionVoice();
                SetActivePlayQuestionVoiceBut(true);
            });

        SetStateSoundsButs();
        // The webcam saves into the custom-image folder, with the student id appended when it is 0
        // or above. For example, student 12 gives that folder path plus "12". The (object) cast
        // lets the int and string branches of the ternary share one type.
        webCamManager.SetUpOutPathFolder(PictureRepository.Instance.externalPathCustomImage + (LessonPlayerController.Instance.CurrentStudentId >= 0 ? (object)LessonPlayerController.Instance.CurrentStudentId : string.Empty));
        EventProcessor.Instance.AddEvent(UserEventType.EventType.SeenPupilSlide, question);
    }

    private void SetImageFromPrevAnswer(string filename)
    {
        // An empty file name means the earlier answer had no picture.
        if (string.IsNullOrEmpty(filename))
        {
            ClearImage();
            return;
        }

        var custom = PictureRepository.Instance.IsCustomImage(filename);
        SetNewSelectedImage(null, filename, custom, MISS_VIDEO);
        // A video gets its full path and a preview frame. A picture is loaded from the cache, and
        // GetCustomPicture is tried when the cache returns no sprite.
        if (FileExplorerManager.IsVideoFile(filename))
        {
            SetVideoPath(PictureRepository.Instance.FoundFullPathToCustomFile(filename));
            VideoPlayerUtility.CreateVideoPreview(VideoMediaPlayer, imageData.VideoPath, SetSelectedImage);
        }
        else
        {
            SetVideoPath("");
            PictureRepository.Instance.TryGetAndPut(filename, PictureRepository.GetFactPicturePath(filename), async cachedPicture =>
            {
                if (cachedPicture.sprite != null)
                {
                    SetSelectedImage(cachedPicture.sprite, MISS_VIDEO);
                    return;
                }

                var cachedFile = await PictureRepository.Instance.GetCustomPicture(filename, selectedImage);
                SetSelectedImage(cachedFile.sprite, MISS_VIDEO);

            }, selectedImage);
        }
    }

    public override void HideRequestPlayer()
    {
        // Closing the player gives control back to ManageIra, silences NPCs and hides the
        // unsaved-answer warning before the base hide.
        LessonPlayerController.Instance.ManageIra(true);
        QuestController.ShutUpEveryoneNPC();
        SetActiveUnSafeAnswer(false);
        base.HideRequestPlayer();
    }

    public void ShowUnSafeAnswer()
    {
        // Closes at once when there is nothing to send, or when an identical successful attempt is
        // already recorded. Otherwise the pupil is warned before leaving.
        if (!answerReadyToSent || LessonPlayerController.Instance.CurrentLessonElement.Attempts.Contains(LessonPlayerController.CompleteElementData.PupilSlideAnswer(true, createRequestId, createSpeechId, imageData.ID)))
        {
            HideRequestPlayer();
            return;
        }

        QuestController.ShutUpEveryoneNPC();
        SetActiveUnSafeAnswer(true);
    }

    public void SetActiveUnSafeAnswer(bool show)
    {
        warningUnSafeAnswer.SetActive(show);
    }

    public void SetActivePlayQuestionVoiceBut(bool show)
    {
        playQuestionVoiceBut.SetActive(show);
    }

    public void SetActiveStopQuestionVoiceBut(bool show)
    {
        stopQuestionVoiceBut.SetActive(show);
    }

    /// <summary>
    /// Перезагружаем слайд ученика из окна создания запроса/вопроса
    /// </summary>
    public void PlayCurrentSlide()
    {
        // Uses base.createRequestId, the question typed in the editor, and its voice, so the
        // teacher previews the slide as a pupil would see it.
        SetupAndShowPlayerWindow(base.createRequestId, createSpeechId);
    }

    /// <summary>
    /// Дать неверный ответ в слайде
    /// </summary>
    public void FailedAnswerSlide()
    {
        // Outside a playing lesson there is no element to finish, so this does nothing.
        if (LessonPlayerController.PlayingLesson == null) return;
        // Differs from CompleteAnswerSlide only in the false flag. Both record the answer text,
        // voice id and picture id.
        LessonPlayerController.Instance.FinishLessonElement(LessonPlayerController.CompleteElementData.PupilSlideAnswer(false, createRequestId, createSpeechId, imageData.ID));
    }

    /// <summary>
    /// Дать верный ответ в слайде
    /// </summary>
    public void CompleteAnswerSlide()
    {
        if (LessonPlayerController.PlayingLesson == null) return;
        LessonPlayerController.Instance.FinishLessonElement(LessonPlayerController.CompleteElementData.PupilSlideAnswer(true, createRequestId, createSpeechId, imageData.ID));
    }

    protected override string CreateMicroUrlRequest(string fileName, List<Pair> tags)
    {
        return base.CreateMicroUrlRequest(fileName, tags);
    }

    public override void SetMicroActions()
    {
        // The player's recorder uploads to the student microphone URL, and
        // AfterSaveMicroVoicePlayer then refreshes the send button.
        microphoneRecorder.SaveRecordingFile = (filePath, bytes) =>
        {
            UpLoadMicroVoice(filePath, bytes, CREATE_STUDENT_MICRO_URL, AfterSaveMicroVoicePlayer);
        };

        // В случае слайда одна  кнопка записи мика повторяется в окне создания и проигрывания слайдов
        slideEditorMicrophoneRecorder.SaveRecordingFile = (filePath, bytes) =>
        {
            UpLoadMicroVoice(filePath, bytes, CREATE_LINK_FOR_CUSTOM_SOUND, AfterSaveMicroVoiceEditor);
        };

        // Uses +=, so each call to SetMicroActions adds another handler to the editor recorder's
        // microphone check.
        slideEditorMicrophoneRecorder.CheckMicroAction += SlideEditorMicroButInteractable;
    }

    protected void AfterSaveMicroVoicePlayer(string mp3FileName)
    {
        AfterSaveMicroVoice(mp3FileName);
        SendAnswerButtonInteract();
    }

    public override void SetNewSelectedImage(Sprite sprite, string pictureId, bool isCustomImage, string videoError)
    {
        // After the base stores the picture, the video button and send button are refreshed,
        // because a picture alone can make the answer ready.
        base.SetNewSelectedImage(sprite, pictureId, isCustomImage, videoError);
        ShowPlayVideoButton(!string.IsNullOrEmpty(imageData.VideoPath));
        SendAnswerButtonInteract();
    }

    protected override void AddVideoVideoToFact(string fileName, string filePath)
    {
        SetVideoPath(filePath);
        SetActiveClearImageButton();
        HidePicturesView();
        // The loading indicator stays on until the preview callback delivers the first frame or an
        // error.
        LoadingProgress.isOn = true;

        VideoPlayerUtility.CreateVideoPreview(VideoMediaPlayer, filePath, (sprite, error) =>
        {
            SetNewSelectedImage(sprite, fileName, true, error);
            LoadingProgress.isOn = false;
        });
    }

    private void SetAnswerText(string text)
    {
        pupilAnswerField.text = text;
    }

    private void ClearAnswerText()
    {
        SetAnswerText("");
    }

    public void AnswerTextChanged()
    {
        // Text over the limit triggers a message, and FieldTextBeyondLimitCorrect then adjusts the
        // field before readiness is checked.
        if (pupilAnswerField.text.Length > maxQuantitySymbols)
        {
            LoadingProgress.instance.RedProgramMessageShow(LanguageControl.languagecontrol.GetbyIndex(MAX_QUANTITY_SYMBOLS_TEXT) + " " + maxQuantitySymbols.ToString() + " " + LanguageControl.languagecontrol.GetbyIndex(SYMBOLS_TEXT));
            FieldTextBeyondLimitCorrect(pupilAnswerField);
        }

        SendAnswerButtonInteract();
        // Refreshes the language flag shown beside the answer field.
        TrySetCurrentTextLanguage(pupilAnswerField.text, countryImagePupilSlide);
    }

    private void SendAnswerButtonInteract()
    {
        sendAnswer.interactable = answerReadyToSent;
    }

    public void OnClickIRAAudioHelp()
    {
        QuestController.GetNPC("IRA_TEST_SPEAKER").Say(ON_CLICK_IRA_AUDIO_HELP);
    }

    public void SendAnswer()
    {
        CompleteAnswerSlide();
        // The element is finished before the player is hidden. HideRequestPlayer then also hands
        // control back to ManageIra.
        HideRequestPlayer();
    }

    public void ShowNotSendingAnswerWindow()
    {
        notSendingReport.SetActive(true);
    }

    public void HideNotSendingAnswerWindow()
    {
        notSendingReport.SetActive(false);
    }

    protected override string FileNameAfterFilter(string filename, bool createDateName)
    {
        // When a student is selected, files go into a subfolder named after the student's id. For
        // example, id 7 gives "7/" followed by the base's filtered name.
        return LessonPlayerController.Instance.CurrentStudentId < 0 ? base.FileNameAfterFilter(filename, createDateName) :
            LessonPlayerController.Instance.CurrentStudentId.ToString() + "/" + base.FileNameAfterFilter(filename, createDateName);
    }

    public override void SetStateSoundsButs()
    {
        // The player uses the same button-state logic as the editor.
        SetStateSlideEditorSoundsButs();
    }

    public virtual void RecordNewStudentRoboVoice()
    {
        QuestController.ShutUpEveryoneNPC();

        var tags = new List<Pair>() { new Pair("SoundType", SoundType.Robot.ToString()) };

        // Unlike the question voice, this request carries the current student id and has no female
        // flag. RecordVoiceForRequestText is given no callbacks.
        var request = new CreateStudentVoiceRequest
        {
            text = pupilAnswerField.text,
            tags = tags,
            language = LanguageControl.languagecontrol.Language.ToString().ToLower(),
            student = LessonPlayerController.Instance.CurrentStudentId,
        };

        var data = JsonConvert.SerializeObject(request);
        RecordVoiceForRequestText(pupilAnswerField.text, "/game/speech/student", data, null, null);
    }

    public override void ClearCurrentVoice()
    {
        SetCreateSpeechId("", "");
        SetStateSoundsButs();
    }

    protected override JobsPairResponse ParseRoboVoiceResponse(string response)
    {
        return base.ParseRoboVoiceResponse(response);
    }

    protected override CreateCustomFileLinkResponse ParseMicroVoiceResponse(string response)
    {
        return base.ParseMicroVoiceResponse(response);
    }

    public void ShowPupilAnswer(string question, string textAnswer, string speechAnswer, string pictureAnswer)
    {
        // Both strings are filtered for display, and the voice is set with empty text. The picture
        // is loaded before speech starts.
        var _textAnswer = textAnswer;
        CheckMicroAndFilterRequestId(ref _textAnswer);
        var _question = question;
        CheckMicroAndFilterRequestId(ref _question);
        SetActiveTeacherDetails(true);
        SetAnswerInDetails(_textAnswer);
        SetQuestionInDetails(_question);
        SetCreateSpeechId(speechAnswer, string.Empty);
        SetAnswerImage(pictureAnswer);
        ShowPlayPupilVoice(!string.IsNullOrEmpty(speechAnswer));
        if (!string.IsNullOrEmpty(imageData.VideoPath))
        {
            ShowPlayPupilVideo(true);

            // For a video answer, the video plays only after the voice has been heard to the end
            // and the preview frame has arrived.
            PlayCustomSpeech(async fullListening =>
            {
                if (fullListening)
                {
                    await WaitExtractFirstFrame();
                    PlayVideoNotFromPlaylist();
                }
            });
        }
        else
        {
            ShowPlayPupilVideo(false);
            PlayCustomSpeech();
        }
    }

    /// <summary>
    /// Polls every 300 ms until the details image has a sprite, which is the first video frame set
    /// by SetAnswerImage.
    /// </summary>
    private async UniTask WaitExtractFirstFrame()
    {
        while (teacherDetailImage.sprite == null)
        {
            await UniTask.Delay(300);
        }
    }

    public void HidePupilAnswer()
    {
        SpeechCashe.speechCashe.Stop();
        SetActiveTeacherDetails(false);
    }

    private void SetActiveTeacherDetails(bool show)
    {
        teacherDetailsWindow.SetActive(show);
    }

    private void SetAnswerInDetails(string answer)
    {
        teacherDetailAnswer.text = answer;
    }

    private void SetQuestionInDetails(string question)
    {
        teacherDetailQuestion.text = question;
    }

    private void ShowPlayPupilVoice(bool show)
    {
        playPupilVoice.SetActive(show);
    }

    private void ShowPlayPupilVideo(bool show)
    {
        playPupilVideo.SetActive(show);
    }

    private void SetAnswerImage(string pictureAnswer)
    {
        // The sprite is reset to null first, so WaitExtractFirstFrame waits for this answer's
        // preview and not the previous one.
        SetDetailsAnswerSprite(null, string.Empty);
        SetCurrentPictureId(pictureAnswer);
        if (string.IsNullOrEmpty(pictureAnswer))
        {
            SetVideoPath("");
            // An answer without a picture shows DefaultImage and has no video path.
            SetDetailsAnswerSprite(DefaultImage, string.Empty);
            return;
        }

        if (FileExplorerManager.IsVideoFile(pictureAnswer))
        {
            // The video path is built directly from the custom-image folder plus the stored name,
            // which may include a student subfolder.
            SetVideoPath(PictureRepository.Instance.externalPathCustomImage + pictureAnswer);
            VideoPlayerUtility.CreateVideoPreview(VideoMediaPlayer, imageData.VideoPath, SetDetailsAnswerSprite);
        }
        else
        {
            SetVideoPath("");
            PictureRepository.Instance.TryGetAndPut(pictureAnswer, PictureRepository.GetFactPicturePath(pictureAnswer), async cachedPicture =>
            {
                if (cachedPicture.sprite != null)
                {
                    SetDetailsAnswerSprite(cachedPicture.sprite, string.Empty);
                    return;
                }

                var cachedFile = await PictureRepository.Instance.GetCustomPicture(pictureAnswer, teacherDetailImage);
                SetDetailsAnswerSprite(cachedFile.sprite, string.Empty);

            }, teacherDetailImage);
        }
    }

    /// <summary>
    /// The error argument is ignored. The signature matches the preview callback so this can be
    /// passed to CreateVideoPreview.
    /// </summary>
    private void SetDetailsAnswerSprite(Sprite sprite, string error)
    {
        teacherDetailImage.sprite = sprite;
    }

    #endregion
}
