/*
 * Drives a teacher's class screen in Unity. It lists, creates, renames and deletes classes, opens
 * one class's pupil list, searches pupils by email, adds them to the class and sends invitations
 * to emails that found no pupil. Each request method turns on LoadingProgress, checks the
 * connection through a callback and sends the call through Statistics.statistics with a success
 * and a failure delegate. The success delegate refreshes the ClassesView panels. AllClasses,
 * CurrentClass, PupilsInCurrentClass and currentEmails carry state between these calls.
 * GetParticularClass must set CurrentClass before the search, add-pupil and delete-pupil paths
 * run, because they read CurrentClass.ID or CurrentClass.Name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class ClassesManagerWithoutScheduleAndResults : MonoBehaviour
{
    [SerializeField] protected Canvas managerMainCanvas;
    /// <summary>
    /// Top-level list of classes. Its DataElements are replaced by SetClassesToView and appended to
    /// by AddNewClass.
    /// </summary>
    [SerializeField] protected ClassesView classesView;
    [SerializeField] protected InputField newClassName;
    [SerializeField] protected Button addNewClass;
    [Header("DeleteWindow")]
    [SerializeField] protected GameObject warningBeforeDelete;
    [SerializeField] protected Text deleteWindowText;
    [SerializeField] protected Button confirmDelete;
    [Header("ParticularClassWindow")]
    [SerializeField] protected ClassesView particularClassView;
    [SerializeField] protected Text className;
    [Header("SearchPupils")]
    [SerializeField] protected ClassesView foundedPupilsView;
    [SerializeField] protected GameObject foundedPupilsGrid;
    [SerializeField] protected Text searchPupilLabel;
    [Header("SearchPupilsByEmails")]
    [SerializeField] protected ClassesView searchByMailView;
    [SerializeField] protected Button searchButton;
    [SerializeField] protected InputField searchByMailField;
    /// <summary>
    /// Panel offering to send invitations to searched emails that matched no pupil. Its send button
    /// is rewired on every showing.
    /// </summary>
    [SerializeField] protected GameObject proposalForMailing;
    /// <summary>
    /// Panel filled by ShowMailingResult. The four text fields below hold the grouped addresses,
    /// and the four objects after them are switched on only when their text is non-empty.
    /// </summary>
    [SerializeField] protected GameObject mailingResult;
    [SerializeField] protected Button sendMailing;
    [SerializeField] protected Button addAllFoundPupils;
    [SerializeField] protected Text notFoundPupilsText;
    [SerializeField] protected Text invalidMailsMailing;
    [SerializeField] protected Text blackListMailsMailing;
    [SerializeField] protected Text validMailsMailing;
    [SerializeField] protected Text notSuccessSendMails;
    [SerializeField] protected GameObject notSuccessSendObj;
    [SerializeField] protected GameObject invalidMailsObj;
    [SerializeField] protected GameObject blackListMailsObj;
    [SerializeField] protected GameObject validMailsObj;
    [Header("QRCode")]
    [SerializeField] protected GameObject qrCodeWindow;
    [SerializeField] protected RawImage qrCodeImage;

    #region Backend Nums
    //Containers URLs
    private const string GET_CLASSES_URL = "/game/classes";
    /// <summary>
    /// An ID is appended to each of these paths. Deleting pupil 15 from class 3 requests
    /// "/game/classes/students/del/15/3".
    /// </summary>
    private const string DELETE_CLASS = "/game/classes/del/";
    private const string GET_PARTICULAR_CLASS_URL = "/game/classes/students/";
    private const string DELETE_PUPIL_URL = "/game/classes/students/del/"; //{id_student}/{id_class};
    //Pupil URLs
    private const string GET_PUPILS = "/game/school/students";
    private const string INVITE_PUPILS = "/game/school/invite";
    private const string ADD_NEW_PUPIL = "/game/classes/students";
    #endregion

    /// <summary>
    /// Localization keys. SEARCH_WINDOW_LABEL goes through LanguageControl.GetbyIndex, while
    /// LIMIT_MAILS_IN_SEARCH is passed straight to RedProgramMessageShow.
    /// </summary>
    private const string SEARCH_WINDOW_LABEL = "interface_label_625";
    private const string LIMIT_MAILS_IN_SEARCH = "interface_label_767";
    /// <summary>
    /// Exceeding this only shows a message. The search button still depends only on there being at
    /// least one valid mail.
    /// </summary>
    private const int MAX_PUPIL_IN_SEARCH = 40;
    /// <summary>
    /// Status values the invite endpoint returns per email. ShowMailingResult groups noMX and
    /// bounced together and skips any other value.
    /// </summary>
    private const string INVALID_EMAIL = "invalid";
    private const string NO_MX = "noMX";
    private const string BOUNCED = "bounced";
    private const string SENT_MAIL = "sent";
    private const string NOT_SUCCESS_SENT_VALID_MAIL = "errorSending";
    /// <summary>
    /// Parsed contents of the search field. SearchPupilByEmail sends its validMails, and
    /// ShowMailingResult reads its invalidMails and noMxMails.
    /// </summary>
    private StringExtension.EmailsFilter currentEmails = StringExtension.EmailsFilter.GetEmpty();

    /// <summary>
    /// Set in Awake. It gives other components a static way to reach the active manager.
    /// </summary>
    public static ClassesManagerWithoutScheduleAndResults ClassesManager { get; private set; }

    /// <summary>
    /// Null until the first class list arrives or a class is created. SetInteractAddClassButton
    /// handles the null case.
    /// </summary>
    public List<OwnerClassData> AllClasses { get; private set; }
    public OwnerClassData CurrentClass { get; private set; }
    /// <summary>
    /// Replaced whenever GetParticularClass succeeds and extended by AddPupilsToClass. Search
    /// results are checked against it with Contains, so matching depends on how PupilInClassData
    /// compares.
    /// </summary>
    public List<PupilInClassData> PupilsInCurrentClass { get; private set; }

    /// <summary>
    /// The first instance claims the static reference. A later instance destroys itself unless
    /// PreloaderContent.outOfAccount is set, in which case it takes over the reference and the
    /// earlier object is left alone.
    /// </summary>
    protected virtual void Awake()
    {
        if (ClassesManager == null)
        {
            ClassesManager = this;
            return;
        }
        if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            ClassesManager = this;
            return; 
        }
    }

    #region RequestMethods

    /// <summary>
    /// Loads every class and hands response.data to SetClassesToView. A failure either shows the
    /// server-unreachable message or the server's own detail text.
    /// </summary>
    protected void GetClasses()
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Classes not loaded. Not internet connection.");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPool<ClassesResponse>(new Statistics.ApiCall<ClassesResponse>(
                GET_CLASSES_URL,
                Statistics.HttpMethod.GET,
                delegate (ClassesResponse response)
                {
                    LoadingProgress.isOn = false;
                    SetClassesToView(response.data);
                },
                delegate (ClassesResponse responseObj, ResponseParser.BadResponseStatus status)
                {
                    LoadingProgress.isOn = false;
                    // Only a server refusal (ResponseCorrect) carries details to show. Any
                    // other status is reported as an unreachable server.
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                    else
                    {
                        Debug.LogError("Not loaded classes details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                }));
        });
    }

    /// <summary>
    /// The raw body is parsed as a JSON list and wrapped with WrapOk, so success always receives a
    /// BaseResponse. A failure only clears the loading indicator and shows no message.
    /// </summary>
    protected void GetPupils()
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Pupils not loaded. Not internet connection.");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<List<PupilInClassData>>>(new Statistics.ApiCall<BaseResponse<List<PupilInClassData>>>(
                GET_PUPILS,
                Statistics.HttpMethod.GET,
                (BaseResponse<List<PupilInClassData>> response) =>
                {
                    LoadingProgress.isOn = false;
                    SetPupilsView(response.data);
                },
                (responseObj, status) =>
                {
                    LoadingProgress.isOn = false;
                }),
               (resp) => BaseResponse<List<PupilInClassData>>.WrapOk(JsonUtilityWrapper.GetJsonList<PupilInClassData>(resp))
                );
        });
    }

    /// <summary>
    /// Sends the emails as a PUT to the pupils path and shows the matching pupils. Any email with
    /// no pupil opens the invitation proposal.
    /// </summary>
    protected void SearchPupilsByEmail(List<string> emails)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Pupils by email not loaded. Not internet connection.");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;

            var request = new PutIdsLink(emails);
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<List<PupilInClassData>>>(new Statistics.ApiCall<BaseResponse<List<PupilInClassData>>>(
                GET_PUPILS,
                Statistics.HttpMethod.PUT,
                JsonUtility.ToJson(request),
                (BaseResponse<List<PupilInClassData>> response) =>
                {
                    LoadingProgress.isOn = false;
                    // Logs a SearchPupils event with the searched addresses joined by commas.
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.SearchPupils, string.Join(", ", emails));
                    var pupils = response.data;
                    var mailsPupilsNotFound = emails.Where(mail => !pupils.Any(pupil => pupil.Username.Equals(mail, System.StringComparison.OrdinalIgnoreCase))).ToList();

                    SetSearchByMailView(pupils);
                    if (mailsPupilsNotFound.Count > 0)
                    {
                        ShowProposalForMailing(true, mailsPupilsNotFound);
                    }
                },
                (responseObj, status) =>
                {
                    LoadingProgress.isOn = false;
                }),
               (resp) => BaseResponse<List<PupilInClassData>>.WrapOk(JsonUtilityWrapper.GetJsonList<PupilInClassData>(resp))
                );
        });
    }

    /// <summary>
    /// The body is read with Newtonsoft into a map from email to status string and passed to
    /// ShowMailingResult. An empty map is only logged, and the result window still opens.
    /// </summary>
    protected void SendInvitePupils(List<string> emails)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Invite pupils. Not internet connection.");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;

            var request = new PutIdsLink(emails);
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<Dictionary<string, string>>>(new Statistics.ApiCall<BaseResponse<Dictionary<string, string>>>(
                INVITE_PUPILS,
                Statistics.HttpMethod.PUT,
                JsonUtility.ToJson(request),
                (BaseResponse<Dictionary<string, string>> response) =>
                {
                    LoadingProgress.isOn = false;
                    Debug.Log("Invite pupils response: " + response);
                    var result = response.data;
                    if (result.Count < 1)
                    {
                        Debug.LogError("Invite pupils result count < 1 " + response);
                    }
                    ShowMailingResult(true, result);
                },
                (responseObj, status) =>
                {
                    LoadingProgress.isOn = false;
                }),
               (resp) => BaseResponse<Dictionary<string, string>>.WrapOk(JsonConvert.DeserializeObject<Dictionary<string, string>>(resp))
                );
        });
    }

    /// <summary>
    /// POSTs the trimmed or raw field text as a new class. On success the field is cleared and the
    /// returned class is appended locally without reloading the list. A CreateClass event then
    /// records the new ID and name.
    /// </summary>
    protected void CreateNewClassRequest(string className)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Lesson not uploaded. Not internet connection. Class name: " + className);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;

            var request = new CreateClassRequest(className);
            Statistics.statistics.SendInThreadPool<ClassResponse>(new Statistics.ApiCall<ClassResponse>(
                GET_CLASSES_URL,
                Statistics.HttpMethod.POST,
                JsonUtility.ToJson(request),
                delegate (ClassResponse response)
                {
                    LoadingProgress.isOn = false;
                    ClearAddLessonField();
                    AddNewClass(response.data);
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.CreateClass, $"{response.data.ID} {className}");

                },
                delegate (ClassResponse response, ResponseParser.BadResponseStatus status)
                {
                    LoadingProgress.isOn = false;
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                    else
                    {
                        Debug.LogError("Not create class: " + className + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(response.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(response.details));
                    }
                }));
        });
    }

    /// <summary>
    /// PUTs the whole serialized class. notSuccessCallback runs when there is no connection and on
    /// every failure status, which lets the caller restore its previous state. Success refreshes
    /// the save buttons and the add-class button, because the set of names may have changed.
    /// </summary>
    public void UpdateClass(OwnerClassData updateClass, System.Action notSuccessCallback)

    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Lesson not update. Not internet connection. Class id: " + updateClass.ID);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                notSuccessCallback();
                return;
            }
            LoadingProgress.isOn = true;

            Statistics.statistics.SendInThreadPool<BaseResponse>(new Statistics.ApiCall<BaseResponse>(
                GET_CLASSES_URL,
                Statistics.HttpMethod.PUT,
                JsonUtility.ToJson(updateClass),
                delegate (BaseResponse response)
                {
                    LoadingProgress.isOn = false;
                    Debug.Log("Update class response: " + response);
                    Debug.Log("Update class success, id: " + updateClass.ID);
                    UpdateAllSaveButtonForClasses();
                    SetInteractAddClassButton();
                },
                delegate (BaseResponse responseObj, ResponseParser.BadResponseStatus status)
                {
                    LoadingProgress.isOn = false;
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                    else
                    {
                        Debug.LogError("Update class: " + updateClass.ID + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                    notSuccessCallback();
                }));
        });
    }

    /// <summary>
    /// Sends the pupils' IDs with CurrentClass.ID once the connection check passes. On success the
    /// pupils are appended to PupilsInCurrentClass and both search views are rebuilt, so the
    /// add-all button reflects the new membership.
    /// </summary>
    public void AddPupilsToClass(List<PupilInClassData> pupils)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Pupil not added. Not internet connection. Class id: " + CurrentClass.ID);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            // CurrentClass is read here, inside the callback, so it must still be set when the
            // connection check returns.
            var request = new AddPupilToClassRequest(pupils.Select(pupil => pupil.ID), CurrentClass.ID);
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPool<BaseResponse>(new Statistics.ApiCall<BaseResponse>(
                ADD_NEW_PUPIL,
                Statistics.HttpMethod.PUT,
                JsonUtility.ToJson(request),
                delegate (BaseResponse response)
                {
                    LoadingProgress.isOn = false;
                    Debug.Log("Add new Pupils success to Class id: " + request.classId);
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.AddPupils, string.Join("; ", pupils.Select(ppl => $"{ppl.ID} {ppl.Name}")));
                    PupilsInCurrentClass.AddRange(pupils);
                    UpdateFoundedPupils();
                    UpdateSearchByMailPupils();
                },
                delegate (BaseResponse responseObj, ResponseParser.BadResponseStatus status)
                {
                    LoadingProgress.isOn = false;
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                    else
                    {
                        Debug.LogError("Add new Pupils to Class id: " + request.classId + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                }));
        });
    }

    /// <summary>
    /// Deletion is a GET on the delete path with the ID appended. Success reloads the whole list
    /// from the server instead of removing the item locally.
    /// </summary>
    public void DeleteClass(long id)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Class not delete. Not internet connection. Class id: " + id);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;

            Statistics.statistics.SendInThreadPool<BaseResponse>(new Statistics.ApiCall<BaseResponse>(
                DELETE_CLASS + id.ToString(),
                Statistics.HttpMethod.GET,
                delegate (BaseResponse response)
                {
                    LoadingProgress.isOn = false;
                    Debug.Log("Delete class success, id: " + id);
                    UpdateClassesAfterDelete();
                },
                delegate (BaseResponse responseObj, ResponseParser.BadResponseStatus status)
                {
                    LoadingProgress.isOn = false;
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                    else
                    {
                        Debug.LogError("Delete class: " + id + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                }));
        });
    }
    /// <summary>
    /// Only records a DeleteClass event with the class ID and name. It sends no delete request of
    /// its own.
    /// </summary>
    public void SentEventDeleteClass(OwnerClassData classData)
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.DeleteClass, $"{classData.ID} { classData.Name}");
    }
    /// <summary>
    /// Loads the pupils of one class. The success order matters: SetCurrentClass must run before
    /// ShowParticularClass, because SetClassName reads CurrentClass.Name. A failure only clears the
    /// loading indicator.
    /// </summary>
    public void GetParticularClass(OwnerClassData classData)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Class not loaded. Not internet connection. Class id: " + classData.ID);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<List<PupilInClassData>>>(new Statistics.ApiCall<BaseResponse<List<PupilInClassData>>>(
                GET_PARTICULAR_CLASS_URL + classData.ID.ToString(),
                Statistics.HttpMethod.GET,
                delegate (BaseResponse<List<PupilInClassData>> response)
                {
                    LoadingProgress.isOn = false;
                    SetPupilsToClass(response.data);
                    SetCurrentClass(classData);
                    ShowParticularClass();
                },
                delegate (BaseResponse<List<PupilInClassData>> responseObj, ResponseParser.BadResponseStatus status)
                {
                    LoadingProgress.isOn = false;
                }),
               (resp) => BaseResponse<List<PupilInClassData>>.WrapOk(JsonUtilityWrapper.GetJsonList<PupilInClassData>(resp))
                );
        });
    }
    /// <summary>
    /// Throws if no class is open, because CurrentClass is dereferenced directly.
    /// </summary>
    public void DeletePupilInCurrentClass(long pupilID)
    {
        DeletePupil(CurrentClass.ID, pupilID);
    }
    /// <summary>
    /// On success the class is fetched again through UpdateParticularClass. This replaces
    /// PupilsInCurrentClass and shows the class view again.
    /// </summary>
    private void DeletePupil(long classId, long pupilId)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(delegate (bool internetConnect)
        {
            if (internetConnect == false)
            {
                Debug.LogError("Pupil not delete. Not internet connection. Pupil id: " + pupilId + " from class: " + classId);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;

            Statistics.statistics.SendInThreadPool<BaseResponse>(new Statistics.ApiCall<BaseResponse>(
                DELETE_PUPIL_URL + pupilId.ToString() + "/" + classId.ToString(),
                Statistics.HttpMethod.GET,
                delegate (BaseResponse response)
                {
                    LoadingProgress.isOn = false;
                    // The event carries the pupil ID as its value and the class ID in its details.
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.DeletePupil, pupilId.ToString(), new EventDetails(classId.ToString()));
                    Debug.Log("Delete pupil success. Pupil id: " + pupilId + " from class: " + classId);
                    UpdateParticularClass();
                },
                delegate (BaseResponse responseObj, ResponseParser.BadResponseStatus status)
                {
                    LoadingProgress.isOn = false;
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                    else
                    {
                        Debug.LogError("Delete pupil. Pupil id: " + pupilId + " from class: " + classId + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                }));

        });
    }

    #endregion

    #region Main Actions / UI
    /// <summary>
    /// The view is shown before the request completes, so it appears first with its previous data.
    /// Subclasses may override this entry step.
    /// </summary>
    protected virtual void ShowClassesManager()
    {
        classesView.ShowClasses();
        GetClasses();
    }

    public void EntranceToClassesManager()
    {
        ShowClassesManager();
    }

    public void HideClassesManager()
    {
        classesView.HideClasses();
    }

    /// <summary>
    /// On the first load AllClasses gets its own copy of the list. Later loads assign the received
    /// list itself.
    /// </summary>
    void SetClassesToView(List<OwnerClassData> classData)
    {
        classesView.DataElements = classData.Cast<object>().ToList();
        AllClasses = AllClasses == null ? new List<OwnerClassData>(classData) : classData;
    }

    /// <summary>
    /// Appends to the view's current list and assigns it back through the DataElements setter.
    /// AllClasses is created here if no list has loaded yet.
    /// </summary>
    void AddNewClass(OwnerClassData newClass)
    {
        var classElements = classesView.DataElements;
        classElements.Add(newClass);
        classesView.DataElements = classElements;
        if (AllClasses == null)
            AllClasses = new List<OwnerClassData>();

        AllClasses.Add(newClass);
    }

    /// <summary>
    /// Finds the class by ID and renames the stored copy. An unknown ID is logged and ignored.
    /// AllClasses must already be non-null.
    /// </summary>
    public void UpdateClassAfterChangeName(OwnerClassData updateClass)
    {
        var index = AllClasses.FindIndex(_class => _class.ID == updateClass.ID);
        if (index < 0)
        {
            Debug.LogError("Not found in all classes update class: " + updateClass.ID);
            return;
        }
        AllClasses[index].SetNewName(updateClass.Name);
    }

    /// <summary>
    /// Elements that are not ClassGUI are skipped by the null-conditional call.
    /// </summary>
    void UpdateAllSaveButtonForClasses()
    {
        classesView.ViewElements.ForEach(delegate (DataBinded element)
        {
            (element as ClassGUI)?.SetInteractSaveButton();
        });
    }

    void UpdateClassesAfterDelete()
    {
        GetClasses();
    }

    #endregion

    #region ParticularClassFields

    public virtual void ShowParticularClass()
    {
        particularClassView.ShowClasses();
        SetClassName();
    }

    /// <summary>
    /// Clears CurrentClass. Any later call that reads it needs a fresh GetParticularClass first.
    /// </summary>
    public virtual void HideParticularClass()
    {
        particularClassView.HideClasses();
        SetCurrentClass(null);
    }

    /// <summary>
    /// Shows the received pupils and also stores the same list as PupilsInCurrentClass.
    /// </summary>
    void SetPupilsToClass(List<PupilInClassData> classData)
    {
        particularClassView.DataElements = classData.Cast<object>().ToList();
        UpdatePupilsList(classData);
    }

    void UpdatePupilsList(List<PupilInClassData> classData)
    {
        PupilsInCurrentClass = classData;
    }

    protected void SetCurrentClass(OwnerClassData newClass)
    {
        CurrentClass = newClass;
    }

    protected void SetClassName()
    {
        className.text = CurrentClass.Name;
    }

    protected void UpdateParticularClass()
    {
        GetParticularClass(CurrentClass);
    }

    #endregion

    #region SearchFields

    /// <summary>
    /// Starts loading all pupils while the class view is swapped for the search grid. The label
    /// uses CurrentClass.Name. Clearing the mail field also switches back to grid mode and resets
    /// the email search state.
    /// </summary>
    public virtual void ShowSearchPupils()
    {
        AudioManager.ClickSound();
        GetPupils();
        particularClassView.HideClasses();
        foundedPupilsView.ShowClasses();
        SetSearchWindowLabel();
        ClearSearchByMailField();
    }
    /// <summary>
    /// Reloads the class so pupils added during the search appear in its list.
    /// </summary>
    public virtual void HideSearchPupils()
    {
        foundedPupilsView.HideClasses();
        UpdateParticularClass();
    }

    /// <summary>
    /// true shows the all-pupils grid; false hides it and shows the email results instead.
    /// </summary>
    public void SetActiveSearchPupilsGrid(bool show)
    {
        foundedPupilsGrid.SetActive(show);
        if (show)
        {
            searchByMailView.HideClasses();
            foundedPupilsView.ShowClasses();
        }
        else
        {
            searchByMailView.ShowClasses();
        }
    }
    void SetPupilsView(List<PupilInClassData> classData)
    {
        foundedPupilsView.DataElements = classData.Cast<object>().ToList();
    }

    protected void SetSearchWindowLabel()
    {
        searchPupilLabel.text = LanguageControl.languagecontrol.GetbyIndex(SEARCH_WINDOW_LABEL) + " «" + CurrentClass.Name + "»";
    }

    /// <summary>
    /// Reassigning a copy of the same data rebuilds the elements, for example their in-class state
    /// after an add. The previous page number is then restored so the user stays in place.
    /// </summary>
    public void UpdateFoundedPupils()
    {
        int pageNumber = foundedPupilsView.CurrentPage;
        foundedPupilsView.DataElements = foundedPupilsView.DataElements.ToList();
        foundedPupilsView.GoToPage(pageNumber);
    }

    /// <summary>
    /// Debounces typing. Each change stops the pending coroutine by name and starts it again, so
    /// keystrokes under 0.2 seconds apart lead to a single parse after the last one.
    /// </summary>
    public void SearchByMailValueChanged()
    {
        StopCoroutine(nameof(SetInteractSearchPupilIE));
        StartCoroutine(nameof(SetInteractSearchPupilIE));
    }

    IEnumerator SetInteractSearchPupilIE()
    {
        // Realtime wait, so the delay is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(0.2f);
        SetInteractSearchPupil();
    }

    /// <summary>
    /// Resets the text, the parsed emails and the result list before re-evaluating the button. The
    /// search button therefore ends up disabled.
    /// </summary>
    public void ClearSearchByMailField()
    {
        searchByMailField.text = "";
        currentEmails = StringExtension.EmailsFilter.GetEmpty();
        SetSearchByMailView(new List<PupilInClassData>());
        SetInteractSearchPupil();
        SetActiveSearchPupilsGrid(true);
    }

    /// <summary>
    /// An empty field keeps the previous currentEmails, which is why ClearSearchByMailField resets
    /// it first. The null-conditional comparisons give false when currentEmails is null, so the
    /// button is then disabled and no message is shown.
    /// </summary>
    void SetInteractSearchPupil()
    {
        LoadingProgress.isOn = true;
        if (!string.IsNullOrEmpty(searchByMailField.text))
        {
            currentEmails = StringExtension.GetEmails(searchByMailField.text);
        }
        LoadingProgress.isOn = false;
        searchButton.interactable = (currentEmails?.validMails.Count > 0);

        if (currentEmails?.validMails.Count > MAX_PUPIL_IN_SEARCH)
            LoadingProgress.instance.RedProgramMessageShow(LIMIT_MAILS_IN_SEARCH);
    }
    /// <summary>
    /// Switches to the email results view, then searches only the addresses that parsed as valid.
    /// </summary>
    public void SearchPupilByEmail()
    {
        SetActiveSearchPupilsGrid(false);
        SearchPupilsByEmail(currentEmails.validMails);
    }

    /// <summary>
    /// The add-all button appears when at least one result is not yet in the class. For an empty
    /// list Any never evaluates the predicate, so PupilsInCurrentClass is not touched.
    /// </summary>
    void SetSearchByMailView(List<PupilInClassData> classData)
    {
        searchByMailView.DataElements = classData.Cast<object>().ToList();
        ShowAddAllPupilsToClassBut(classData.Any(pupil => !PupilsInCurrentClass.Contains(pupil)));
    }

    /// <summary>
    /// Same rebuild-and-restore-page approach as UpdateFoundedPupils, plus a recount of the add-all
    /// button against the updated PupilsInCurrentClass.
    /// </summary>
    public void UpdateSearchByMailPupils()
    {
        int pageNumber = searchByMailView.CurrentPage;
        searchByMailView.DataElements = searchByMailView.DataElements.ToList();
        ShowAddAllPupilsToClassBut(searchByMailView.DataElements.Cast<PupilInClassData>().Any(pupil => !PupilsInCurrentClass.Contains(pupil)));
        searchByMailView.GoToPage(pageNumber);
    }

    /// <summary>
    /// Sends only the found pupils who are not already members, so existing members are not added
    /// twice.
    /// </summary>
    public void AddAllFoundPupilsToClass()
    {
        AddPupilsToClass(
            searchByMailView.DataElements.Cast<PupilInClassData>().Where(pupil => !PupilsInCurrentClass.Contains(pupil)).ToList());
    }

    /// <summary>
    /// Listeners are removed before one is added, so a click sends only the latest list of
    /// addresses. The list is captured by the closure.
    /// </summary>
    void ShowProposalForMailing(bool show, List<string> mails)
    {
        if (show)
        {
            proposalForMailing.SetActive(true);
            sendMailing.onClick.RemoveAllListeners();
            sendMailing.onClick.AddListener(delegate
            {
                AudioManager.ClickSound();
                HideProposalMailing();
                SendInvitePupils(mails);
            });

            notFoundPupilsText.text = string.Join(", ", mails);
        }
        else
        {
            proposalForMailing.SetActive(false);
        }
    }

    public void HideProposalMailing()
    {
        ShowProposalForMailing(false, null);
    }

    /// <summary>
    /// Groups the server's per-email statuses into four comma-separated strings. For example,
    /// {"a@x":"sent","b@y":"noMX","c@z":"invalid"} gives valid "a@x", blacklist "b@y" and invalid
    /// "c@z". Addresses rejected during client-side parsing are placed before the server's invalid
    /// and noMX groups.
    /// </summary>
    void ShowMailingResult(bool show, Dictionary<string, string> result)
    {
        if (show)
        {
            mailingResult.SetActive(true);

            string invalidMails = "";
            string blackListMails = "";
            string validMail = "";
            string notSuccessSendMailsStr = "";
            foreach (var res in result)
            {
                // Every address gets a trailing ", ". The TrimEnd calls below remove the last one,
                // turning "a@x, b@x, " into "a@x, b@x".
                string mail = res.Key + ", ";
                switch (res.Value)
                {
                    case INVALID_EMAIL:
                        invalidMails += mail;
                        break;
                    case NO_MX:
                    case BOUNCED:
                        blackListMails += mail;
                        break;
                    case NOT_SUCCESS_SENT_VALID_MAIL:
                        notSuccessSendMailsStr += mail;
                        break;
                    case SENT_MAIL:
                        validMail += mail;
                        break;
                }
            }

            // Client-side invalid entries are shown only if they are non-empty, longer than two
            // characters and free of carriage returns.
            var invalidMailsPreFiltered = string.Join(", ", currentEmails.invalidMails.Where(mail => !string.IsNullOrEmpty(mail) && mail.Length > 2 && !mail.Contains("\r")));
            var blackListsMailsPreFiltered = string.Join(", ", currentEmails.noMxMails);
            invalidMailsMailing.text =
                ((string.IsNullOrEmpty(invalidMailsPreFiltered) ? "" : invalidMailsPreFiltered + ", ") + invalidMails.TrimEnd(' ').TrimEnd(','));
            blackListMailsMailing.text =
                ((string.IsNullOrEmpty(blackListsMailsPreFiltered) ? "" : blackListsMailsPreFiltered + ", ") + blackListMails.TrimEnd(' ').TrimEnd(','));
            validMailsMailing.text = validMail.TrimEnd(' ').TrimEnd(',');
            notSuccessSendMails.text = notSuccessSendMailsStr.TrimEnd(' ').TrimEnd(',');

            // Each group's panel is visible only when its text is non-empty, so a result with no
            // failures hides both error panels.
            invalidMailsObj.SetActive(!string.IsNullOrEmpty(invalidMailsMailing.text));
            blackListMailsObj.SetActive(!string.IsNullOrEmpty(blackListMailsMailing.text));
            validMailsObj.SetActive(!string.IsNullOrEmpty(validMailsMailing.text));
            notSuccessSendObj.SetActive(!string.IsNullOrEmpty(notSuccessSendMails.text));
        }
        else
        {
            mailingResult.SetActive(false);
        }
    }

    public void HideMailingResult()
    {
        ShowMailingResult(false, null);
    }
    public void ShowAddAllPupilsToClassBut(bool show)
    {
        addAllFoundPupils.gameObject.SetActive(show);
    }
    #endregion

    #region InputFields

    /// <summary>
    /// Enabled when the name is non-empty and differs from every existing class name. The
    /// comparison is case-sensitive: with "5A" existing, typing "5a" enables the button and "5A"
    /// disables it.
    /// </summary>
    protected void SetInteractAddClassButton()
    {
        addNewClass.interactable = !string.IsNullOrEmpty(newClassName.text) && (AllClasses == null || !AllClasses.Any(_class => _class.Name == newClassName.text));
    }

    public void CreateNewClass()
    {
        CreateNewClassRequest(newClassName.text);
    }

    void ClearAddLessonField()
    {
        newClassName.text = "";
    }

    /// <summary>
    /// Trims surrounding spaces when editing ends, so the name check and the request see the
    /// trimmed text.
    /// </summary>
    public void EndNewClassNameEdit()
    {
        newClassName.text = newClassName.text.Trim();
    }

    public void CorrectNewClassName()
    {
        SetInteractAddClassButton();
    }
    #endregion

    #region WarningBeforeDelete

    void SetActiveDeleteWarning(bool active)
    {
        warningBeforeDelete.SetActive(active);
    }

    /// <summary>
    /// Rewires the confirm button each time, so only the latest action runs. On click it plays a
    /// sound, invokes the action if it is non-null and then closes the warning.
    /// </summary>
    public void ShowWarningBeforeDelete(string text, System.Action deleteAction)
    {
        SetActiveDeleteWarning(true);
        deleteWindowText.text = text;
        confirmDelete.onClick.RemoveAllListeners();
        confirmDelete.onClick.AddListener(delegate { AudioManager.ClickSound(); deleteAction?.Invoke(); HideDeleteWarning(); });
    }

    public void HideDeleteWarning()
    {
        SetActiveDeleteWarning(false);
    }
    #endregion
}
