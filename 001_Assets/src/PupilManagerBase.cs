/*
 * Manages a pupil list and a pupil registration form. It loads pupils from a server into a paged
 * view, searches schools and teachers as the user types, fills the form from school QR codes, and
 * creates, updates and deletes pupils. The first instance is kept in the static PupilManager, and
 * Start holds the first load until authorization has completed. Each server call checks
 * connectivity through InternetChecker first and sets LoadingProgress.isOn while a request is
 * pending; the response callbacks clear it. Subclasses plug in through SetClickActionShowButton,
 * OnGotPupils, UpdateRelevantView and the virtual create and delete-warning methods.
 */
#pragma warning disable CS0618

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using Assets.Scripts.CL;

public class PupilManagerBase : MonoBehaviour
{
    /// <summary>
    /// Paged list view whose DataElements list holds the pupils shown. Its count decides whether
    /// hiding the registration window returns to the list, and whether a delete reopens
    /// registration.
    /// </summary>
    [SerializeField]
    protected PupilsView pupilsView = null;

    // PupilRegistration windows
    [SerializeField]
    private GameObject registrationWindow = null;
    
    [SerializeField]
    private Text showPupilsButText = null;
    
    [SerializeField]
    protected GameObject noInternetPoint = null;
    
    /// <summary>
    /// Scanner used by ShowQrScanner; it is hidden only after a QR code has been decoded and
    /// parsed.
    /// </summary>
    [SerializeField]
    private WebCamManager webCamManager = null;

    [Header("Registration window")]
    [SerializeField]
    protected InputField pupilNameField = null;
    
    [SerializeField]
    protected InputFieldExtension teacherField = null;
    
    [SerializeField]
    protected InputFieldExtension schoolField = null;
    
    [SerializeField]
    protected InputFieldExtension cityField = null;
   
    [SerializeField]
    private Button registerBut = null;
    
    /// <summary>
    /// badColor tints the school or teacher field when its text is neither empty nor an exact entry
    /// of the found suggestions; goodColor restores plain white.
    /// </summary>
    private readonly Color32 badColor = new Color32(255, 130, 130, 255);
    private readonly Color32 goodColor = new Color32(255, 255, 255, 255);

    /// <summary>
    /// Suggestion dropdowns for school and teacher searches; their CurrentInfos decide whether the
    /// typed school or teacher text counts as valid for registration.
    /// </summary>
    [SerializeField]
    private PupilRegInfoView schoolRegView = null;
    
    [SerializeField]
    private PupilRegInfoView teacherRegView = null;

    // Messages
    [SerializeField]
    private GameObject schoolMessage = null;
    
    [SerializeField]
    private GameObject teacherMessage = null;
    
    /// <summary>
    /// Clear icons beside each field, switched on only while that field holds text.
    /// </summary>
    [SerializeField]
    private GameObject clearName = null;
    
    [SerializeField]
    private GameObject clearSchool = null;
    
    [SerializeField]
    private GameObject clearTeacher = null;
    
    [SerializeField]
    private GameObject clearCity = null;

    [Header("DeleteWindow")]
    [SerializeField]
    protected GameObject warningBeforeDelete = null;
   
    [SerializeField]
    protected Text deleteWindowText = null;
    
    [SerializeField]
    protected Button confirmDelete = null;

    /// <summary>
    /// Server paths. DELETE_PUPIL ends with a slash because the pupil id is appended directly, so
    /// id 42 becomes "/game/students/me/del/42".
    /// </summary>
    private const string GET_PUPILS = "/game/students/me";

    private const string CREATE_PUPIL = "/game/students";

    private const string SEARCH_SCHOOLS = "/game/school/name";

    private const string SEARCH_TEACHERS = "/game/teacher/name";

    private const string DELETE_PUPIL = "/game/students/me/del/";

    /// <summary>
    /// Localization keys; SetTextShowButton uses CONNECT_TO_SCHOOL when there are no pupils and
    /// PUPILS_AND_SCHOOLS when there are.
    /// </summary>
    private const string CONNECT_TO_SCHOOL = "interface_label_608";

    private const string PUPILS_AND_SCHOOLS = "interface_label_609";

    private const string DUPLICATE_PUPIL_NAME_ERROR = "interface_label_656";

    /// <summary>
    /// Location tag passed with every analytics event raised in this class.
    /// </summary>
    protected const string PUPILS_LOCATION = "pupils_manager";

    public List<PupilInClassData> AvailablePupils => pupilsView.AvailablePupils;

    
    /// <summary>
    /// Looks the id up in PupilsManager.Instance's list, which is a separate singleton from
    /// PupilManager. When nothing matches, it builds a placeholder with ID -1 that uses the offline
    /// license username for both name arguments and has two empty lists for its info.
    /// </summary>
    public PupilInClassData GetPupilOrDefault(long id) 
    {
        PupilInClassData data = PupilsManager.Instance.AvailablePupils.FirstOrDefault((pupil) => pupil.ID == id);
        if (data != null)
            return data;
        List<string> schools = new List<string>();
        PupilInfo info = new PupilInfo(schools, new List<string>());
        string name = Authorization.OfflineLicenseController.Username;
        data = new PupilInClassData(-1, name, name, info);
        return data;
    }


    /// <summary>
    /// Singleton slot: Awake stores the first instance here and destroys the GameObject of any
    /// later one.
    /// </summary>
    public static PupilManagerBase PupilManager { get; private set; }

    protected virtual void Awake()
    {
        if (PupilManager == null)
        {
            PupilManager = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    protected virtual void Start()
    {
        // If authorization is already done, loading starts at once; otherwise Init is subscribed
        // to AuthorizeCompleted, so pupils are not requested before login.
        if (Authorization.AuthorizationController.Instance.IsAuthorized)
        {
            Init();
        }
        else
        {
            Authorization.AuthorizationController.Instance.AuthorizeCompleted += Init;
        }
    }

    private void Init()
    {
        // Loads pupils and wires the focus handlers of the school and teacher fields; both need
        // the serialized fields to be assigned.
        GetPupils();
        SetSelectedFieldsAction();
    }



    protected void SetTextShowButton(bool pupilsContains)
    {
        string labelKey = pupilsContains ? PUPILS_AND_SCHOOLS : CONNECT_TO_SCHOOL;
        showPupilsButText.text = labelKey.GetLocalization();
    }

    /// <summary>
    /// Empty hook. It receives false when the pupil load finds no internet, and true after any
    /// server answer or a successful create or delete.
    /// </summary>
    public virtual void SetClickActionShowButton(bool internetConnect)
    {

    }

    
    private void SetPupilsViewData(List<PupilInClassData> pupilsData)
    {
        // The view stores plain objects, so the typed list is cast into a new object list.
        pupilsView.DataElements = pupilsData.Cast<object>().ToList();
    }

    private void AddNewPupil(PupilInClassData newPupil)
    {
        // The analytics events are raised before the pupil is appended; assigning the list back
        // runs the DataElements setter again instead of relying on the in-place Add alone.
        SentEventAddNewPupil(newPupil);

        var list = pupilsView.DataElements;
        list.Add(newPupil);
        pupilsView.DataElements = list;
    }

    private void SentEventAddNewPupil(PupilInClassData newPupil)
    {
        EventDetails details = new EventDetails($"Create pupil: {newPupil.ID} with name: {newPupil.Name}");
        // A CreatePupil event is always raised.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.CreatePupil, PUPILS_LOCATION, details);

        // The school event follows only when there is at least one school, since Aggregate throws
        // on an empty list. Schools are joined with ", ", so ["A","B"] becomes "A, B".
        if (newPupil.Info.Schools.Count <= 0)
            return;

        string schoolsData = newPupil.Info.Schools.Aggregate((sequence, element) => sequence + ", " + element);
        details = new EventDetails($"Pupil: {newPupil.ID} with name: {newPupil.Name}, connect to schools: {schoolsData}");
        EventProcessor.Instance.AddEvent(UserEventType.EventType.ConnectPupilToSchool, PUPILS_LOCATION, details);
    }

    public void AddSchoolToCurrentPupil(string school)
    {
        pupilsView.CurrentPupilShow.AddFoundSchool(school);
    }

    public void AddTeacherToCurrentPupil(string teacher)
    {
        pupilsView.CurrentPupilShow.AddFoundTeacher(teacher);
    }

    public void UpdateViewAfterDeletePupil(long id)
    {
        // Keeps every element except the one with the deleted id.
        pupilsView.DataElements = pupilsView.DataElements.Where(element => ((PupilInClassData)element).ID != id).ToList();

        // When the last pupil is gone, the list is hidden and the registration form opens, so the
        // user is not left on an empty list.
        if (pupilsView.DataElements.Count < 1)
        {
            pupilsView.HideClasses();
            ShowPupilRegistration();
        }
    }

    public void UpdateViewAfterUpdatePupil(PupilInClassData updateData)
    {
        pupilsView.UpdateCurrentData(updateData);
    }


    private void SetActiveRegistrationWindow(bool active)
    {
        registrationWindow.SetActive(active);
    }

    
    public void ShowPupilRegistration()
    {
        // Opening clears every field, so the name is empty and the register button starts
        // disabled, while the empty school and teacher fields show as valid.
        SetActiveRegistrationWindow(true);
        ClearAllRegisterFields();
        SetInteractRegButton();
    }

    public void HidePupilRegistration()
    {
        // Stops speech playback before closing. The list reappears only if pupils exist; otherwise
        // nothing is shown.
        SpeechCashe.speechCashe.Stop();
        SetActiveRegistrationWindow(false);

        if (pupilsView.DataElements.Count > 0)
        {
            ShowPupilManagerWindow();
        }
    }

    public void ShowPupilManagerWindow()
    {
        pupilsView.ShowClasses();
    }

    public void HidePupilManagerWindow()
    {
        pupilsView.HideClasses();
    }


    private void SetInteractRegButton()
    {
        // A teacher or school entry is valid when it is empty or is an exact entry of its
        // dropdown's CurrentInfos. A value typed by hand that was never returned by a search keeps
        // the button off.
        bool excITeacher = string.IsNullOrEmpty(teacherField.text) || (teacherRegView.CurrentInfos != null && teacherRegView.CurrentInfos.Contains(teacherField.text));
        bool exceptSchool = string.IsNullOrEmpty(schoolField.text) || (schoolRegView.CurrentInfos != null && schoolRegView.CurrentInfos.Contains(schoolField.text));
        // Requires more than two non-blank name characters: "  Al " trims to length 2 and is
        // rejected, while "Ann" passes if both other checks hold.
        registerBut.interactable = pupilNameField.text.Trim().Length > 2 && excITeacher && exceptSchool;

        SetColorRegSchoolField(exceptSchool);
        SetColorRegTeacherField(excITeacher);
    }

    private void SetColorRegTeacherField(bool good)
    {
        var colors = teacherField.colors;
        colors.normalColor = good ? goodColor : badColor;
        teacherField.colors = colors;
        // The warning message appears only when the field is invalid and not focused, so it stays
        // hidden while the user is still typing.
        ShowTeacherMessage(!teacherField.isFocused && !good);
    }

    private void SetColorRegSchoolField(bool good)
    {
        var colors = schoolField.colors;
        colors.normalColor = good ? goodColor : badColor;
        schoolField.colors = colors;
        ShowSchoolMessage(!schoolField.isFocused && !good);
    }

    private void SetSelectedFieldsAction()
    {
        // On selecting the field, the suggestion list reopens if an earlier search left results,
        // and the warning message is hidden.
        schoolField.SetSelectedAction(() => 
        {
            if (schoolRegView.DataElements?.Count > 0)
                schoolRegView.ShowRegInfoWindow();
            ShowSchoolMessage(false);
        });
        teacherField.SetSelectedAction(() => 
        {
            if (teacherRegView.DataElements?.Count > 0)
                teacherRegView.ShowRegInfoWindow();
            ShowTeacherMessage(false);
        });
    }

    private void ShowSchoolMessage(bool show)
    {
        schoolMessage.SetActive(show);
    }

    private void ShowTeacherMessage(bool show)
    {
        teacherMessage.SetActive(show);
    }


    public void ShowFoundedStrings(List<string> foundedStrings, PupilRegInfoView view)
    {
        // Replaces the suggestions; the list opens when there is at least one match and closes
        // when there are none.
        view.DataElements = foundedStrings.Cast<object>().ToList();

        if (foundedStrings.Count > 0)
            view.ShowRegInfoWindow();
        else
            view.HideRegInfoWindow();
    }



    public void HideRegFoundedSchool()
    {
        schoolRegView.HideRegInfoWindow();
    }

    public void HideRegFoundedTeacher()
    {
        teacherRegView.HideRegInfoWindow();
    }


    protected void ClearAllRegisterFields()
    {
        ClearNameField();
        ClearSchoolField();
        ClearTeacherField();
        ClearCityField();
    }

    public void ClearNameField()
    {
        pupilNameField.text = "";
    }
    public void ClearSchoolField()
    {
        schoolField.text = "";
    }
    public void ClearTeacherField()
    {
        teacherField.text = "";
    }
    public void ClearCityField()
    {
        cityField.text = "";
    }


    // Name field actions
    public void CorrectPupilField()
    {
        // Runs on each name edit: it rechecks the register button and shows the clear icon while
        // any text remains.
        SetInteractRegButton();
        clearName.SetActive(!string.IsNullOrEmpty(pupilNameField.text));
    }


    public void EndEditPupilName()
    {
        // Trims on end-edit so the stored name matches what the length check measured.
        pupilNameField.text = pupilNameField.text.Trim();
    }

    // Teacher field actions
    public async void EndEditTeachersField()
    {
        // Rechecks validity first. After a short wait, it registers a click callback that hides
        // the teacher suggestions, unless a request is loading at that moment, in which case no
        // callback is registered.
        SetInteractRegButton();

        // 200 ms delay; the false argument makes it follow scaled game time.
        await UniTask.Delay(200, false);
        if (LoadingProgress.isOn)
            return;
        QuestSceneClickController.Instance.SetCallbackAfterClick(HideRegFoundedTeacher);
    }

    // School field actions
    public async void EndEditSchoolsField()
    {
        // Same flow as the teacher field, but the callback hides the school suggestions.
        SetInteractRegButton();

        await UniTask.Delay(200, false);
        if (LoadingProgress.isOn)
            return;
        QuestSceneClickController.Instance.SetCallbackAfterClick(HideRegFoundedSchool);
    }


    public void CorrectTeacherField()
    {
        // The clear icon follows the text whether or not a search runs.
        clearTeacher.SetActive(!string.IsNullOrEmpty(teacherField.text));

        // Text that already matches a suggestion, for example one picked from the list, needs no
        // new search, only a recheck of the button.
        if (teacherRegView.CurrentInfos != null && teacherRegView.CurrentInfos.Contains(teacherField.text))
        {
            SetInteractRegButton();
            return;
        }
        // SetInteractRegButton is passed as the callback so validity is rechecked once the new
        // results arrive.
        SearchTeacherByField(teacherField, teacherRegView, SetInteractRegButton);
    }

    public void CorrectSchoolField()
    {
        clearSchool.SetActive(!string.IsNullOrEmpty(schoolField.text));

        // Same shortcut as the teacher field; the search below also takes the city text.
        if (schoolRegView.CurrentInfos != null && schoolRegView.CurrentInfos.Contains(schoolField.text))
        {
            SetInteractRegButton();
            return;
        }
        SearchSchoolByFields(schoolField, cityField, schoolRegView, SetInteractRegButton);
    }

    public void CorrectCityField()
    {
        // The city is only a search filter, so editing it neither searches nor rechecks the
        // button.
        clearCity.SetActive(!string.IsNullOrEmpty(cityField.text));
    }


    public void SearchTeacherByField(InputField field, PupilRegInfoView view, Action callback)
    {
        string fieldText = field.text.Trim();

        // Searches only when the trimmed text is longer than two characters. Shorter text empties
        // the suggestions and hides the list.
        if (fieldText.Length > 2)
        {
            SearchTeachers(fieldText, view, field, callback);
        }
        else
        {
            view.DataElements = new List<object>();
            view.HideRegInfoWindow();
        }
    }

    public void SearchSchoolByFields(InputField schlField, InputField ctField, PupilRegInfoView view, Action callback)
    {
        var schlFieldText = schlField.text.Trim();
        var cityFieldText = ctField.text.Trim();

        // Only the school text gates the search; the city may be empty and is still passed along.
        if (schlFieldText.Length > 2)
        {
            SearchSchools(schlFieldText, cityFieldText, view, schlField, ctField, callback);
        }
        else
        {
            view.DataElements = new List<object>();
            view.HideRegInfoWindow();
        }
    }

    public void SetSchoolFieldText(string newText)
    {
        schoolField.text = newText;
    }

    public void SetTeacherFieldText(string newText)
    {
        teacherField.text = newText;
    }

    public void SetCityFieldText(string newText)
    {
        cityField.text = newText;
    }

    public void ShowQrScanner()
    {
        // GetQrCode is given to the scanner as its result handler.
        webCamManager.ShowQrScanner(GetQrCode);
    }

    public void GetQrCode(string qrCode)
    {
        // Blank scan results are ignored, and the scanner stays open.
        if (string.IsNullOrWhiteSpace(qrCode))
            return;

        try
        {
            // Decodes base64 into UTF-8 JSON and then into SchoolQRCodeData. Any failure in these
            // steps lands in the catch, so HideWebcam is skipped and scanning can continue.
            var data = JsonUtility.FromJson<SchoolQRCodeData>(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(qrCode)));
            SetQRSchoolData(data);
            webCamManager.HideWebcam();
        }
        catch (Exception e)
        {
            Debug.Log("Try parse qrCode not success: " + e.Message);
        }
    }

    private void SetQRSchoolData(SchoolQRCodeData data)
    {
        var teacher = data.teacher;
        var school = data.school.name;

        // Makes the QR's school name and teacher the only suggestion entries before filling the
        // city, school and teacher fields from the same data.
        schoolRegView.DataElements = new List<object> { school };
        teacherRegView.DataElements = new List<object> { teacher };
        SetCityFieldText(data.school.city);
        SetSchoolFieldText(data.school.name);
        SetTeacherFieldText(data.teacher);
    }

    #region DeletePupil

    protected void SetActiveDeleteWarning(bool active)
    {
        warningBeforeDelete.SetActive(active);
    }

    public virtual void ShowWarningBeforeDelete(string text, Action deleteAction)
    {
        SetActiveDeleteWarning(true);
        deleteWindowText.text = text;
        // One confirm button is reused, so earlier delete actions are removed first; otherwise a
        // confirm would also run previous deletes.
        confirmDelete.onClick.RemoveAllListeners();
        confirmDelete.onClick.AddListener(() =>
        {

            // The delete action runs first, then the warning closes; a null action only closes it.
            deleteAction?.Invoke();
            HideDeleteWarning();
        });
    }

    public void HideDeleteWarning()
    {
        SetActiveDeleteWarning(false);
    }
    #endregion



    #region API_Communication

    public void GetPupils(Action<GetPupilsResponse> callback)
    {
        // Entry point for callers that need the raw response instead of the default OnGotPupils
        // handling.
        GetPupilsWithCallback(callback);
    }

    private void GetPupilsWithCallback(Action<GetPupilsResponse> callback)
    {
        // The trailing null argument belongs to CheckInternetWithCallback; its meaning is not
        // shown here.
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            TimeChecker.UpdatedTime -= GetPupils; //set in GetPupilsWithCallback
            if (!internetConnect)
            {
                Debug.LogError("Pupils not loaded. Not internet connection.");
                SetClickActionShowButton(false);
                // An offline load subscribes GetPupils to the next time update. The unsubscribe at
                // the start of every check keeps this path from stacking handlers. The retry uses
                // OnGotPupils, not the caller's callback.
                TimeChecker.UpdatedTime += GetPupils;
                return;
            }

            Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<GetPupilsResponse>(GET_PUPILS, Statistics.HttpMethod.GET,
                (response) =>
                {
                    // The caller's callback runs before the show button is re-enabled.
                    callback.Invoke(response);
                    SetClickActionShowButton(true);
                },
                (GetPupilsResponse responseObj, ResponseParser.BadResponseStatus status) =>
                {
                    SetClickActionShowButton(true);

                    // Only a server refusal (ResponseCorrect) shows a message; other statuses only re-enable the
                    // show button.
                    switch (status)
                    {
                         case ResponseParser.BadResponseStatus.ResponseCorrect:
                        {
                            Debug.LogError("Not loaded classes details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                            break;
                        }
                    }
                }));
        }, null);
    }

    public void GetPupils()
    {
        // Default load: the response replaces the view's pupil list through OnGotPupils.
        GetPupilsWithCallback(OnGotPupils);
    }

    /// <summary>
    /// Overridable; the base version only replaces the view data with response.data.
    /// </summary>
    protected virtual void OnGotPupils(GetPupilsResponse response)
    {
        SetPupilsViewData(response.data);
    }

    
    public void SearchSchools(string schoolFieldText, string cityFieldText, PupilRegInfoView infoView, InputField schlField, InputField ctField, Action callback)
    {
        // isOn is raised before the connectivity check and again before the request; only the
        // response callbacks clear it.
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            if (!internetConnect)
            {
                Debug.LogError("Schools not loaded. Not internet connection.");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }

            LoadingProgress.isOn = true;
            // The texts form the path: school "North" and city "Oslo" give
            // "/game/school/name/North/Oslo", and an empty city leaves a trailing slash. The body
            // is parsed as a JSON string list and wrapped as a successful response.
            Statistics.statistics.SendInThreadPoolWithCustomParsing(new Statistics.ApiCall<BaseResponse<List<string>>>($"{SEARCH_SCHOOLS}/{schoolFieldText}/{cityFieldText}", Statistics.HttpMethod.GET,
                (BaseResponse<List<string>> response) =>
                {
                    LoadingProgress.isOn = false;
                    ShowFoundedStrings(response.data, infoView);
                    callback();

                    var newSchoolText = schlField.text;
                    var newCityText = ctField.text;

                    // If the fields changed while the request was pending, the search runs again
                    // with the current texts, so results catch up with the latest typing.
                    if (schoolFieldText != newSchoolText || cityFieldText != newCityText)
                    {
                        SearchSchools(newSchoolText, newCityText, infoView, schlField, ctField, callback);
                    }
                },
                (BaseResponse<List<string>> responseObj, ResponseParser.BadResponseStatus status) =>
                {
                    LoadingProgress.isOn = false;
                    // ResponseCorrect means the server answered with a refusal; any other status is
                    // treated as the server being unreachable. On ResponseCorrect nothing is shown
                    // here.
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                }),
                resp => BaseResponse<List<string>>.WrapOk(JsonUtilityWrapper.GetJsonList<string>(resp)));
        }, null);
    }

    public void SearchTeachers(string fieldText, PupilRegInfoView infoView, InputField field, Action callback) //Get data set
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            if (!internetConnect)
            {
                Debug.LogError("Teachers not loaded. Not internet connection.");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }

            LoadingProgress.isOn = true;
            // Unlike the school search, the teacher text travels as a JSON body in a PUT request,
            // not in the path.
            Statistics.statistics.SendInThreadPoolWithCustomParsing(new Statistics.ApiCall<BaseResponse<List<string>>>(SEARCH_TEACHERS, Statistics.HttpMethod.PUT,
                JsonUtility.ToJson(new ValueContainer(fieldText)),
                (BaseResponse<List<string>> response) =>
                {
                    LoadingProgress.isOn = false;
                    ShowFoundedStrings(response.data, infoView);
                    callback();

                    var newText = field.text;
                    // Same catch-up rule: a change of the field during the request starts another
                    // search with the new text.
                    if (fieldText != newText)
                        SearchTeachers(newText, infoView, field, callback);
                }, (BaseResponse<List<string>> responseObj, ResponseParser.BadResponseStatus status) =>
                {
                    LoadingProgress.isOn = false;
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                }),
                (resp) => BaseResponse<List<string>>.WrapOk(JsonUtilityWrapper.GetJsonList<string>(resp)));
        }, null);
    }

    public void CreateNewPupilWithCallback(string studentName, string teacher, string school, Action<GetPupilResponse> callback)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            if (!internetConnect)
            {
                Debug.LogError("Pupil not uploaded. Not internet connection.");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }

            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPool(
                new Statistics.ApiCall<GetPupilResponse>(CREATE_PUPIL, Statistics.HttpMethod.POST, JsonUtility.ToJson(new CreatePupilRequest(studentName, teacher, school)),
                    (response) =>
                    {
                        LoadingProgress.isOn = false;
                        AddNewPupil(response.data);
                        callback(response);
                    },
                    (responseObj, status) =>
                    {
                        LoadingProgress.isOn = false;
                        // Statuses other than ResponseCorrect mean no usable answer, so only the
                        // unreachable-server message shows.
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }

                        // A duplicate-name refusal shows its own localization key; any other
                        // detail is converted through ConnectionStatus.
                        if (DuplicatePupilName(responseObj.details))
                        {
                            Debug.LogError("Not create pupil: " + studentName + " details: " + LanguageControl.languagecontrol.GetbyIndex(DUPLICATE_PUPIL_NAME_ERROR));
                            LoadingProgress.instance.RedProgramMessageShow(DUPLICATE_PUPIL_NAME_ERROR);
                        }
                        else
                        {
                            Debug.LogError("Not create pupil: " + studentName + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                        }
                    }));
        }, null);
    }

    public virtual void CreateNewPupil() //Send data set
    {
        // Sends the raw field texts. The name was trimmed on end-edit; the teacher and school
        // texts are not trimmed here.
        CreateNewPupilWithCallback(pupilNameField.text, teacherField.text, schoolField.text, (response) =>
        {
            // After success, the form closes, the view moves back a page and the show button is
            // re-enabled.
            HidePupilRegistration();
            pupilsView.PrevPage();
            SetClickActionShowButton(true);
        });
    }

    public bool DuplicatePupilName(string details)
    {
        // Exact string comparison with the exception name the server puts in details.
        return details == "org.springframework.dao.DuplicateKeyException";
    }

    public void UpdatePupil(UpdatePupilRequest update, Action successCallback)
    {
        // The old record is captured before the request so the school events can compare old and
        // new schools. First throws if the id is not in AvailablePupils.
        PupilInClassData oldData = AvailablePupils.First(pupil => pupil.ID == update.id);

        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            if (!internetConnect)
            {
                Debug.LogError("Pupil not updated. Not internet connection.");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }

            LoadingProgress.isOn = true;
            // PUTs the whole update to the create path. This method does not touch the view;
            // refreshing is left to successCallback.
            Statistics.statistics.SendInThreadPool(
                new Statistics.ApiCall<BaseResponse>(CREATE_PUPIL, Statistics.HttpMethod.PUT, JsonUtility.ToJson(update),
                    (response) =>
                    {
                        LoadingProgress.isOn = false;
                        Debug.Log("Update new pupil response: " + response);
                        PrepareAndSentEventUpdatePupil(oldData, update);
                        successCallback();
                    },
                    (responseObj, status) =>
                    {
                        LoadingProgress.isOn = false;
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }

                        Debug.LogError("Not update pupil: " + update.name + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }));
        }, null);
    }

    private void PrepareAndSentEventUpdatePupil(PupilInClassData source, UpdatePupilRequest update)
    {
        // With no schools before and after, there is nothing to report.
        if (source.Info.Schools.Count == 0 && update.Schools.Count == 0)
            return;

        // Set differences: old [A,B] and new [B,C] give removeSchools [A] and addSchools [C]; a
        // pupil whose schools did not change raises no event.
        List<string> removeSchools = source.Info.Schools.Except(update.Schools).ToList();
        List<string> addSchools = update.Schools.Except(source.Info.Schools).ToList();

        SentSchoolEvent(UserEventType.EventType.RemovePupilFromSchool, removeSchools, (source.ID, source.Name));
        SentSchoolEvent(UserEventType.EventType.ConnectPupilToSchool, addSchools, (source.ID, source.Name));
    }

    private void SentSchoolEvent(UserEventType.EventType @event, List<string> schools, (long id, string name) pupilInfo)
    {
        // Empty lists are skipped because Aggregate throws on them and there is nothing to report.
        if (schools.Count <= 0)
            return;

        string schoolsData = schools.Aggregate((sequence, element) => sequence + ", " + element);
        EventDetails details = new EventDetails($"Pupil: {pupilInfo.id} with name: {pupilInfo.name}, schools: {schoolsData}");
        EventProcessor.Instance.AddEvent(@event, PUPILS_LOCATION, details);
    }

    public void DeletePupil(long id)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            if (!internetConnect)
            {
                Debug.LogError("Pupil not delete. Not internet connection. Pupil id: " + id);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }

            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPool(
                new Statistics.ApiCall<BaseResponse>(DELETE_PUPIL + id.ToString(), Statistics.HttpMethod.GET,
                (response) =>
                {
                    LoadingProgress.isOn = false;
                    Debug.Log("Delete pupil response: " + response);

                    Debug.Log("Delete pupil success, id: " + id);
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.DeletePupil, PUPILS_LOCATION, new EventDetails($"Pupil: {id}"));


                    // After the analytics event, the pupil leaves the view, which may reopen
                    // registration; then the show button is re-enabled and the subclass hook runs.
                    UpdateViewAfterDeletePupil(id);
                    SetClickActionShowButton(true);
                    UpdateRelevantView();
                },
                (responseObj, status) =>
                {
                    LoadingProgress.isOn = false;
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                        return;
                    }

                    Debug.LogError("Delete pupil: " + id + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                }));
        }, null);
    }

    /// <summary>
    /// Empty hook called after a successful delete, once the view and the show button are updated.
    /// </summary>
    protected virtual void UpdateRelevantView()
    {

    }
    #endregion
}
