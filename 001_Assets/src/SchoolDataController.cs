/*
 * Loads a school record from the server, shows it in editable fields in a window, checks each
 * field, and sends the edits back with a PUT to the same endpoint. After authorization the record
 * is fetched, copied into the fields, and the window opens if any stored value fails validation.
 * Each internet check goes through OnInternetStateChanged, which sets save-button, panel and
 * offline-image visibility and retries a missing load. The Save button stays enabled only when all
 * fields are valid and there is unsaved input or a failed send. Subclasses can change what happens
 * after a load or a send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SchoolDataController : MonoBehaviour
{
   public SchoolData SchoolData { get; private set; }

    public static SchoolDataController Instance { get; private set; }

    [SerializeField]
    private GameObject window;

    /// <summary>
    /// Reading uses the window's active state; each assignment also logs an In or Out event for the
    /// data screen.
    /// </summary>
    public bool Showed
    {
        get
        {
            return window.activeSelf;
        }
        private set
        {
            EventProcessor.Instance.AddEvent(value ? UserEventType.EventType.In : UserEventType.EventType.Out, "SchoolData");
            window.SetActive(value);
        }
    }

    protected bool HasNotValidField
    {
        get
        {
            return dataFields.Any(dataField => !dataField.ValueValid);
        }
    }

    /// <summary>
    /// Compares each field with the stored record through GetValue; while no record is loaded
    /// GetValue returns "", so any non-empty field counts as changed.
    /// </summary>
    protected bool fieldsChanged
    {
        get
        {
            return dataFields.Any(data => data.Value != GetValue(data.Id));
        }
    }

    [SerializeField]
    protected List<SchoolDataField> dataFields;
    [SerializeField]
    private GameObject fieldsPanel;
    [SerializeField]
    protected Button saveButton;
    /// <summary>
    /// Shown when a record is loaded but the connection is lost, while bigNoInternetImage covers
    /// the case where nothing was loaded yet.
    /// </summary>
    [SerializeField]
    private GameObject noInternetImage;
    [SerializeField]
    private GameObject bigNoInternetImage;
    [SerializeField]
    private GameObject noInternetWindow;

    private const string SCHOOL_DATA_URL = "/game/school/my";

    private const string PROCESSING = "processing";
    private const string SEND = "authorization_label_66";
    private const string SUCCESS = "authorization_label_81";
    private const string INCORRECT_FIELDS = "authorization_label_82";

    /// <summary>
    /// True from the start of a fetch until it ends, so SetInternetDependencies and Show do not
    /// start or hide a second load.
    /// </summary>
    private bool loading;
    /// <summary>
    /// Keeps Save enabled after a failed PUT, since SetValues has already made the record match the
    /// fields and fieldsChanged is false.
    /// </summary>
    private bool sendFailed;

    /// <summary>
    /// Starts as an empty lambda so it is never null and can be invoked without a check.
    /// </summary>
    private Action<bool> OnInternetStateChanged = (a) => { };

    /// <summary>
    /// Caller-supplied action run once a send succeeds; Close clears it.
    /// </summary>
    private System.Action SuccessSendSchoolData;

    /// <summary>
    /// Hook for subclasses, run after a successful load and also when the load is skipped for lack
    /// of internet.
    /// </summary>
    protected Action onSchoolDataGeted = () => { };

    private void Awake()
    {
        // The first instance becomes the singleton; a later one is destroyed unless the account
        // flag is set, in which case it replaces the stored instance.
        if(Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject); 
            }
            else
            {
                Instance = this;
            }
        }            
    }

    private void Start()
    {
        StartCoroutine(GetSchoolDataAfterAutorize());
        OnInternetStateChanged += SetInternetDependencies;
    }

    private void OnDestroy()
    {
        OnInternetStateChanged -= SetInternetDependencies;
    }

    public void Show()
    {
        // Unlike SimpleShow, Show stops speech and runs an internet check, which updates the
        // offline images and may start a load.
        SpeechCashe.speechCashe.Stop();


        InternetChecker.CheckInternetWithCallback(
            (internetConnect) =>
            {
                OnInternetStateChanged(internetConnect);
            }, null);
        

        Showed = true;
        SetupSaveButton();

        // A fetch already in progress keeps the processing message on screen.
        if (loading)
        {
            LoadingProgress.isOn = true;
            LoadingProgress.instance.StaffRedMessageShow(true, PROCESSING);
        }
    }

    public void SimpleShow()
    {
        Showed = true;
        SetupSaveButton();
    }

    public virtual void Close()
    {
        AudioManager.ClickSound();
        Showed = false;
        SetSuccessSendAction(null);

        // Calls SetData on each field, the same step SetFields runs after a load.
        dataFields.ForEach((data) => data.SetData());
    }

    /// <summary>
    /// Four cases: data and connection show panel and Save; data but offline hide Save and show the
    /// small image; no data but online start a fetch; no data and offline hide the panel and show
    /// the big image.
    /// </summary>
    private void SetInternetDependencies(bool hasConnect)
    {
        bool hasData = SchoolData != null;

        if (!hasData && hasConnect && !loading)
        {
            GetSchoolData();
        }

        saveButton.gameObject.SetActive(hasConnect);
        noInternetImage.SetActive(hasData && !hasConnect);
        bigNoInternetImage.SetActive(!hasData && !hasConnect);
        fieldsPanel.SetActive(hasData || hasConnect);
    }


    protected virtual IEnumerator GetSchoolDataAfterAutorize()
    {
        // GetSchoolData is passed as the callback, with a condition that is true while the user is
        // not authorized.
        yield return new CustomWaitForBoolean(
            () => !Authorization.AuthorizationController.Instance.IsAuthorized, 
            GetSchoolData);


    }

    private IEnumerator ShowAfterLoading()
    {
        // Holds while the scene loader is not in the Done phase.
        yield return new CustomWaitForBoolean(() => !(SceneLoadController.Instance.Phase == Phase.Done));

        yield return new CustomWaitForSecondsRealtime(2, () => 
        {
            // Checked again after the two realtime seconds, since the user may have fixed the
            // fields or opened the window meanwhile.
            if (HasNotValidField && !Showed)
            {
            Show();
            LoadingProgress.instance.RedProgramMessageShow(INCORRECT_FIELDS);
            }
        });
        
    }
    private void GetSchoolData()
    {
        // Set before the connection check so repeated internet callbacks do not start parallel
        // requests.
        loading = true;

        InternetChecker.CheckInternetWithCallback(
            (internetConnect) =>
        {
            OnInternetStateChanged(internetConnect);

            if (!internetConnect)
            {
                loading = false;
                LoadingProgress.isOn = false;
                Debug.LogError("Cannot get SchoolData from server. Connection not avalible");
                onSchoolDataGeted();
                return;
            }

            if (Showed)
            {
                LoadingProgress.isOn = true;
                LoadingProgress.instance.StaffRedMessageShow(true, PROCESSING);
            }

            Statistics.statistics.SendInThreadPool<SchoolDataResponse>(
                new Statistics.ApiCall<SchoolDataResponse>(
                SCHOOL_DATA_URL,
                Statistics.HttpMethod.GET,
                (response) =>
                {
                    loading = false;

                    LoadingProgress.isOn = false;

                    if (Showed)
                    {
                        LoadingProgress.instance.StaffRedMessageShow(false, "");
                    }

                    // Builds a new record from the response, then copies it into the fields before
                    // validity is tested.
                    SchoolData = new SchoolData(response.data);

                    SetFields();

                    // Invalid stored data opens the window for the user after scene loading
                    // instead of waiting for them to open it.
                    if (HasNotValidField && !Showed)
                    {
                        StartCoroutine(ShowAfterLoading());
                    }

                    onSchoolDataGeted();
                },
                (res,status) =>
                {
                    // SchoolData stays null here, so the next online result from
                    // SetInternetDependencies tries the load again.
                    loading = false;

                    LoadingProgress.isOn = false;

                    if (Showed)
                    {
                        LoadingProgress.instance.StaffRedMessageShow(false, "");
                    }

                    Debug.Log("SchoolData not loaded. Bad response");

                }));
        },null);
    }

    public void SetSuccessSendAction(System.Action successAction)
    {
        SuccessSendSchoolData = successAction;
    }

    public void SendSchoolData()
    {
        // Cleared first so a new attempt uses only the current fields' state for the Save button.
        sendFailed = false;

        LoadingProgress.isOn = true;
        LoadingProgress.instance.RedProgramMessageShow(SEND);
        AudioManager.ClickSound();

        InternetChecker.CheckInternetWithCallback(
            (internetConnect) =>
            {
                OnInternetStateChanged(internetConnect);

                if (!internetConnect)
                {
                    return;
                }

                LoadingProgress.isOn = true;

                // Without a loaded record there is nothing to serialize, so the progress indicator
                // is hidden and no request is made.
                if (SchoolData == null)
                {
                    LoadingProgress.isOn = false;
                    LoadingProgress.instance.StaffRedMessageShow(false, "");
                    return;
                }

                // Writes each field's value into SchoolData so JsonUtility serializes the edited
                // values.
                SetValues();

                string schoolData = JsonUtility.ToJson(SchoolData);

                Statistics.statistics.SendInThreadPool<BaseResponse>(
                    new Statistics.ApiCall<BaseResponse>(
                SCHOOL_DATA_URL,
                    Statistics.HttpMethod.PUT,
                    schoolData,
                (response) =>
                {
                    Debug.Log(response);
                    LoadingProgress.isOn = false;

                    LoadingProgress.instance.StaffRedMessageShow(false, "");
                    ConnectionStatus.Instance.ShowGreenMessage("data sent");
                    // Runs before OnDataSent, because the default OnDataSent calls Close, which
                    // clears this action.
                    SuccessSendSchoolData?.Invoke();

                    OnDataSent();

                },
                (responseObj, status) =>
                {
                    LoadingProgress.isOn = false;
                    // Set before SetupSaveButton so Save stays enabled for a retry even though
                    // fields now match the record.
                    sendFailed = true;
                    SetupSaveButton();

                    // Any status other than ResponseCorrect means the server could not be reached. Only a
                    // ResponseCorrect status carries error details that are turned into a message.
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                        return;
                    }

                    Debug.LogError("Not loaded classes details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));

                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));

                }));

                // Runs right after queuing the PUT: SetValues made the fields match the record and
                // sendFailed is false, so Save turns non-interactable until the request fails.
                SetupSaveButton();

            }, noInternetWindow);
    }

    /// <summary>
    /// Subclasses can override this to stay open after sending; by default the window closes.
    /// </summary>
    protected virtual void OnDataSent()
    {
        Close();
    }

    private void SetFields()
    {
        dataFields.ForEach((data)=> data.SetData());
    }

    public void SetupSaveButton()
    {
        // Example: all fields valid and nothing edited gives false; one edit, or a failed send,
        // gives true; any invalid field gives false.
        saveButton.interactable = !HasNotValidField && (fieldsChanged || sendFailed);
    }

    public void SetValues()
    {
        dataFields.ForEach(data => SetValue(data.Id, data.Value));

    }

    /// <summary>
    /// Ids outside the eight listed cases are ignored and leave the record unchanged.
    /// </summary>
    private void SetValue(string id, string value)
    {
        switch (id)
        {
            case "name":
                {
                    SchoolData.name = value;
                }
                break;

            case "city":
                {
                    SchoolData.city = value;
                }
                break;

            case "address":
                {
                    SchoolData.address = value;
                }
                break;

            case "region":
                {
                    SchoolData.region = value;
                }
                break;

            case "contact":
                {
                    SchoolData.contact = value;
                }
                break;

            case "position":
                {
                    SchoolData.position = value;
                }
                break;
            case "email":
                {
                    SchoolData.email = value;
                }
                break;
            case "phone":
                {
                    SchoolData.phone = value;
                }
                break;

        }

    }

    /// <summary>
    /// An unknown id is never valid, so a field with an unexpected Id keeps HasNotValidField true
    /// and Save disabled.
    /// </summary>
    public bool CheckValue(string Id, string value)
    {
        switch (Id)
        {
            case "name":
                {
                    return !string.IsNullOrEmpty(value) ;
                }
            case "city":
                {
                    // City must be non-empty and also differ from the literal "test123".
                    return !string.IsNullOrEmpty(value) && !value.Equals("test123");
                }
            case "address":
                {
                    return !string.IsNullOrEmpty(value) ;
                }
            case "region":
                {
                    return !string.IsNullOrEmpty(value) ;
                }
            case "contact":
                {
                    return !string.IsNullOrEmpty(value) ;
                }
            case "position":
                {
                    return !string.IsNullOrEmpty(value) ;
                }
            case "email":
                {
                    return value.IsEmailValid();
                }
            case "phone":
                {
                    return CheckPhoneNumber(value);
                }
            default:
                return false;
        }
    }

    public string GetValue(string Id)
    {
        // Without a loaded record every id reads as "", as does any unknown id below.
        if(SchoolData == null)
        {
            return "";
        }


        switch (Id)
        {
            case "name":
                {
                    return SchoolData.name;
                }
            case "city":
                {
                    return SchoolData.city;
                }
            case "address":
                {
                    return SchoolData.address;
                }
            case "region":
                {
                    return SchoolData.region;
                }
            case "contact":
                {
                    return SchoolData.contact;
                }
            case "position":
                {
                    return SchoolData.position;
                }
            case "email":
                {
                    return SchoolData.email;
                }
            case "phone":
                {
                    return SchoolData.phone;
                }
            default:
                return "";
        }
    }

    /// <summary>
    /// Accepts an optional "+" and one to three digit country code, then 3, 3, 2 and 2 digits, each
    /// group separated by at most one of dash, dot, space or bracket, with surrounding whitespace
    /// allowed; "9123456789" and "+7(912)345-67-89" both match.
    /// </summary>
    private bool CheckPhoneNumber(string value)
    {
        return System.Text.RegularExpressions.Regex.Match(value, @"^\s*(?:\+?(\d{1,3}))?[-. (]{0,1}(\d{3})[-. )]{0,1}(\d{3})[-. ]{0,1}(\d{2})[-. ]{0,1}(\d{2})\s*$").Success;
    }
}
