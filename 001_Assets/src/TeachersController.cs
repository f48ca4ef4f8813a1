/*
 * Keeps a list of teacher accounts fetched from the server and drives four UI windows around it:
 * the main list, registration of a new teacher, attaching an existing teacher, and logging in as a
 * teacher. Most server actions first run InternetChecker.CheckInternetWithCallback, update
 * connection-dependent UI through SetInternetDependencies, then send an ApiCall through
 * Statistics.statistics whose success callback often refetches the list with GetTeachers. The
 * Teachers list is replaced as a whole by SetTeachers and mirrored into the list view.
 * LoadingProgress.isOn is raised before requests and cleared in their callbacks, and a successful
 * teacher login or exit raises ChangeTeacher.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Authorization;
using static Statistics;

/// <summary>
/// Exposes one active instance through Instance; the SetActive* and End*Edit methods are virtual so
/// subclasses can change window display and field handling.
/// </summary>
public class TeachersController : MonoBehaviour
{
    /// <summary>
    /// Starts empty and is replaced, not merged, by each successful GetTeachers, so lookups such as
    /// GetTeacherName return empty until the first fetch completes.
    /// </summary>
    public List<TeacherData> Teachers { get; private set; } = new List<TeacherData>();
    [Header("Teachers window")]
    [SerializeField] protected GameObject window;
    [SerializeField] private TeachersListView teachers;
    [SerializeField] private GameObject noInternetImage;
    [SerializeField] private Button regWindowButton;
    [SerializeField] private Button authWindowButton;
    [Header("Login window")]
    [SerializeField] protected GameObject loginWindow;
    [SerializeField] private InputField eMailFieldLogin;
    [SerializeField] private InputField passwordFieldLogin;
    [SerializeField] private Button loginButton;
    [SerializeField] private Text loginButtonText;
    [SerializeField] private Button restorePasswordButton;
    [SerializeField] private Text restorePasswordText;
    /// <summary>
    /// Shown by ShowLoginWindow and hidden by ShowLoginWindowIfUserExists.
    /// </summary>
    [SerializeField] private GameObject footnote;
    [Header("Registration window")]
    [SerializeField] protected GameObject regWindow;
    [SerializeField] private InputField eMailFieldReg;
    [SerializeField] private CheckboxOnOff checkBoxMailReg;
    [SerializeField] private InputField passwordFieldReg;
    [SerializeField] private CheckboxOnOff passwordBoxReg;
    [SerializeField] private InputField confirmPasswordFieldReg;
    [SerializeField] private CheckboxOnOff confirmPasswordBoxReg;
    [SerializeField] private InputField fullNameFieldReg;
    [SerializeField] private Button registerationButton;
    /// <summary>
    /// Optional; the tooltip setters skip it when it is null.
    /// </summary>
    [SerializeField] private IncapsulateToolTipHolder registrationButtonToolTip;
    [Header("Authorization window")]
    [SerializeField] protected GameObject authWindow;
    [SerializeField] private InputField eMailFieldAuth;
    [SerializeField] private InputField passwordFieldAuth;
    [SerializeField] private InputField fullNameFieldAuth;
    [SerializeField] private Toggle AuthTeacherToggle;
    [SerializeField] private Button authButton;
    [SerializeField] private IncapsulateToolTipHolder authButtonToolTip;
    [Header("Other")]
    [SerializeField] private GameObject noInternetWindow;

    /// <summary>
    /// TEACHER_URL serves GET for the list, POST to add and PUT to rename; REMOVE_TEACHER_URL gets
    /// the teacher email appended directly.
    /// </summary>
    private const string TEACHER_URL = "/game/teacher";
    private const string REMOVE_TEACHER_URL = "/game/teacher/del/";
    private const string CREATE_TOKEN = "/pub/create/token";

    /// <summary>
    /// Minimum lengths compared with &gt;=, so with 3 a value like "abc" passes and "ab" fails.
    /// </summary>
    private const int PASSWORD_LENGTH = 3;
    private const int FULLNAME_LENGTH = 3;

    /// <summary>
    /// Keys handed to LoadingProgress message methods and to LanguageControl.GetbyIndex, not
    /// display text.
    /// </summary>
    private const string SEND = "authorization_label_66";
    private const string SEND_FAIL = "authorization_label_67";
    private const string EMPTY_FIELDS = "authorization_label_76";
    private const string EMAIL_NOT_CHECKED = "interface_label_320";
    private const string EMPTY_EMAIL_FIELD = "authorization_label_34";
    private const string TEACHER_DISCONNECTED = "authorization_label_102";
    private const string PROCESSING = "processing";
    private const string DATA_UPDATED = "interface_label_1228";
    private const string EMAIL_NOT_VALID_TOOLTIP = "authorization_label_40";
    private const string WRONG_PASSWORD_CONFIRM = "wrong_password_confirmation";
    private const string NO_INTERNET = "common_caption_53";

    /// <summary>
    /// Pieces that GetToolTipTextAboutEmptyField looks up and joins into one too-short message.
    /// </summary>
    private const string TEXT_IN_FIELD = "interface_label_547";
    private const string PASSWORD_FIELD_NAME = "authorization_label_4";
    private const string FULLNAME_FIELD_NAME = "authorization_label_74";
    private const string TOO_SHORT = "interface_label_548";
    private const string MIN_LENGTH = "interface_label_549";
    private const string SIMBOLS = "interface_label_594";

    /// <summary>
    /// Name recorded with the In and Out events when the main window opens and closes.
    /// </summary>
    private const string WINDOW_NAME = "Teachers window";

    /// <summary>
    /// Each check reads the current field text through the IsEmailValid string extension, so it
    /// reflects input at the moment of the call.
    /// </summary>
    private bool IsAuthMailValid() { return eMailFieldAuth.text.IsEmailValid(); }
    private bool IsRegMailValid() { return eMailFieldReg.text.IsEmailValid(); }
    private bool IsLoginMailValid() { return eMailFieldLogin.text.IsEmailValid(); }

    private bool isRegPasswordValid { get { return passwordFieldReg.text.Length >= PASSWORD_LENGTH; } }
    private bool isAuthPasswordValid { get { return passwordFieldAuth.text.Length >= PASSWORD_LENGTH && confirmPasswordFieldReg.text == passwordFieldReg.text; } }
    /// <summary>
    /// True only when the confirmation meets the minimum length and equals the password; "abc" and
    /// "abc" pass, "abc" and "abd" fail.
    /// </summary>
    private bool isRegConfirmPasswordValid { get { return confirmPasswordFieldReg.text.Length >= PASSWORD_LENGTH && passwordFieldReg.text == confirmPasswordFieldReg.text; } }

    private bool isRegFullNameValid { get { return fullNameFieldReg.text.Length >= FULLNAME_LENGTH; } }
    private bool isAuthFullNameValid { get { return fullNameFieldAuth.text.Length >= FULLNAME_LENGTH; } }

    /// <summary>
    /// Follows the main window's own active flag; RemoveTeacher uses it to refresh the list only
    /// while the window is open.
    /// </summary>
    public bool Showed { get { return window.activeSelf; } }
    /// <summary>
    /// Raised after a successful login as a teacher or a successful exit back to the user's own
    /// account.
    /// </summary>
    public event Action ChangeTeacher;

    public static TeachersController Instance { get; private set; }

    /// <summary>
    /// Text colours for SetButtonInteractable: the same white, with alpha 128 of 255 for the
    /// disabled state.
    /// </summary>
    readonly Color32 ENABLED_COLOR = new Color32(255, 255, 255, 255);
    readonly Color32 DISABLED_COLOR = new Color32(255, 255, 255, 128);

    /// <summary>
    /// A second instance destroys itself unless PreloaderContent.outOfAccount is set; in that case
    /// the newest instance takes over Instance and the earlier one is not destroyed here.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                // The return keeps the destroyed duplicate from assigning itself to Instance.
                return;
            }
            Instance = this;
        }
    }

    public void Show()
    {
        // Stops speech, logs the open event, starts an asynchronous refresh and shows the window
        // at once, so old data can show until GetTeachers finishes.
        SpeechCashe.speechCashe.Stop();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, WINDOW_NAME);
        GetTeachers(null);
        SetActiveTeachersMainWindow(true);
    }

    public void Close()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, WINDOW_NAME);
        AudioManager.ClickSound();
        SetActiveTeachersMainWindow(false);
    }

    protected virtual void SetActiveTeachersMainWindow(bool show)
    {
        window.SetActive(show);
    }

    /// <summary>
    /// Without a connection the no-internet image shows, the list viewport hides and both buttons
    /// that open the registration and attach windows are disabled.
    /// </summary>
    private void SetInternetDependencies(bool hasConnect)
    {
        noInternetImage.SetActive(!hasConnect);
        teachers.ShowViewport(hasConnect);
        regWindowButton.interactable = hasConnect;
        authWindowButton.interactable = hasConnect;
    }

    public string GetTeacherName(string worker)
    {
        // Exact, case-sensitive email match over the loaded list; with duplicate emails the first
        // is used, and no match or an unloaded list gives an empty string.
        var teacher = Teachers.Find((item) => { return item.Email == worker; });
        if (teacher != null)
        {
            return teacher.Name;
        }
        return "";
    }

    public void AfterTeacherLoggedOut()
    {
        GetTeachers(null);
    }

    /// <summary>
    /// The callback runs only after a successful fetch and after Teachers is replaced; offline or
    /// on an error response it never runs, so callers that close a window in it leave the window
    /// open.
    /// </summary>
    protected void GetTeachers(Action callback)
    {
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            SetInternetDependencies(internetConnect);
            // Returns before any request; LoadingProgress.isOn is not touched on this path.
            if (!internetConnect)
            {
                LoadingProgress.instance.StaffRedMessageShow(false, SEND_FAIL);
                Debug.LogError("Cannot get Teachers from server. Connection not avalible");
                return;
            }

            LoadingProgress.isOn = true;
            LoadingProgress.instance.RedProgramMessageShow(PROCESSING, null, 3f);
            Statistics.statistics.SendInThreadPoolWithCustomParsing(new Statistics.ApiCall<BaseResponse<List<TeacherData>>>(
                TEACHER_URL,
                HttpMethod.GET,
                (response) =>
                {
                    LoadingProgress.isOn = false;
                    LoadingProgress.instance.GreenProgramMessageShow(DATA_UPDATED, 3f);

                    // response.data is the list produced by the custom parser passed below.
                    SetTeachers(response.data, callback);
                },
                (noOk, status) =>
                {
                    // On failure only the progress flag is cleared; Teachers keeps its previous
                    // contents and the callback is skipped.
                    LoadingProgress.isOn = false;
                }
            ),
                response =>
                {
                    // The body is parsed as a bare JSON list and wrapped in an ok BaseResponse,
                    // instead of the default BaseResponse parsing.
                    return BaseResponse<List<TeacherData>>.WrapOk(JsonUtilityWrapper.GetJsonList<TeacherData>(response));
                });

        }, null);
    }

    private void SetTeachers(List<TeacherData> teachersData, Action callback)
    {
        // Teachers references the received list, while the view gets a new list of the same items
        // cast to object; callback runs after both are set.
        Teachers = teachersData;
        teachers.DataElements = Teachers.Cast<object>().ToList();
        callback?.Invoke();
    }

    //-----Registration-----

    public void ShowRegistrationWindow()
    {
        AudioManager.ClickSound();
        SetRegistrationButtonToolTipText();
        SetActiveRegWindow(true);
    }

    public void CloseRegistrationWindow()
    {
        AudioManager.ClickSound();
        SetActiveRegWindow(false);
        // Fields are cleared after hiding so the next open starts blank with the checkboxes back
        // at Unknown.
        ClearFields();
    }

    protected virtual void SetActiveRegWindow(bool show)
    {
        regWindow.SetActive(show);
    }

    public void OnRegistration() // from registration button
    {
        AudioManager.ClickSound();
        // Only emptiness is checked here; length and match rules act through the registration
        // button's interactable state set by CheckInputDataReg.
        if (HasEmptyFieldsRegistration())
            return;
        RegistrationTeacher();
    }

    /// <summary>
    /// Sends an add request with isNew set; on success it logs CreateTeacher and refetches, and the
    /// window closes and fields clear only after that refetch succeeds.
    /// </summary>
    public void RegistrationTeacher()
    {
        LoadingProgress.isOn = true;
        LoadingProgress.instance.StaffRedMessageShow(true, SEND);
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            SetInternetDependencies(internetConnect);
            if (!internetConnect)
            {
                LoadingProgress.instance.StaffRedMessageShow(false, SEND_FAIL);
                return;
            }
            AddTeacher(
                new AddTeacherRequest() { username = eMailFieldReg.text, password = passwordFieldReg.text, name = fullNameFieldReg.text, isNew = true },
                () =>
                {
                    // Reads the email after the add succeeds and before the refetch callback
                    // clears the fields.
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.CreateTeacher, eMailFieldReg.text);
                    GetTeachers(() =>
                    {
                        SetActiveRegWindow(false);
                        ClearFields();
                    });
                });
        }, noInternetWindow);
    }

    private void SetRegistrationButtonToolTipText()
    {
        if (registrationButtonToolTip == null) return;
        // Passes GetRegistrationButtonToolTipText as a delegate rather than a fixed string.
        registrationButtonToolTip.SetDisableText(GetRegistrationButtonToolTipText);
    }

    /// <summary>
    /// Returns the text for the first failing rule in this order: email checkbox, password length,
    /// confirmation, full name. A valid email with password "ab" yields the too-short password
    /// text; if every rule passes it returns the text for a fixed key.
    /// </summary>
    private string GetRegistrationButtonToolTipText()
    {
        if (checkBoxMailReg.State != CheckboxState.On)
            return LanguageControl.languagecontrol.GetbyIndex(EMAIL_NOT_VALID_TOOLTIP);
        if (!isRegPasswordValid)
            return GetToolTipTextAboutEmptyField(PASSWORD_FIELD_NAME);
        if (!isRegConfirmPasswordValid)
            return LanguageControl.languagecontrol.GetbyIndex(WRONG_PASSWORD_CONFIRM);
        if (!isRegFullNameValid)
            return GetToolTipTextAboutEmptyField(FULLNAME_FIELD_NAME);
        return LanguageControl.languagecontrol.GetbyIndex("authorization_9");
    }

    /// <summary>
    /// Trims the email before validating. Offline, the email checkbox goes Off and
    /// CheckInputDataReg is skipped, so the registration button keeps its previous state and
    /// LoadingProgress.isOn stays true.
    /// </summary>
    public virtual void EndEditEMailReg()
    {
        LoadingProgress.isOn = true;
        eMailFieldReg.text = eMailFieldReg.text.Trim();
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            SetInternetDependencies(internetConnect);
            if (internetConnect == false)
            {
                LoadingProgress.instance.RedProgramMessageShow(EMAIL_NOT_CHECKED, null, 3f);
                checkBoxMailReg.SetState(CheckboxState.Off);
                return;
            }
            LoadingProgress.isOn = false;

            //проверка валидности введенных данных		
            CheckboxState checkboxState = IsRegMailValid() ? CheckboxState.On : CheckboxState.Off;
            checkBoxMailReg.SetState(checkboxState);
            CheckInputDataReg();
        }, null);
    }

    /// <summary>
    /// Sets the password box from its own length, then CheckPasswordsEquals may override both boxes
    /// once the other one has been edited, and finally the button state is recomputed.
    /// </summary>
    public virtual void EndPasswordEditReg()
    {
        CheckboxState checkboxState = isRegPasswordValid ? CheckboxState.On : CheckboxState.Off;
        passwordBoxReg.SetState(checkboxState);
        CheckPasswordsEquals();
        CheckInputDataReg();
    }

    /// <summary>
    /// Same sequence as EndPasswordEditReg, starting from the confirmation box.
    /// </summary>
    public virtual void EndConfirmPasswordEditReg()
    {
        CheckboxState checkboxState = isRegConfirmPasswordValid ? CheckboxState.On : CheckboxState.Off;
        confirmPasswordBoxReg.SetState(checkboxState);
        CheckPasswordsEquals();
        CheckInputDataReg();
    }

    /// <summary>
    /// Does nothing while either box is Unknown, the state ClearFields leaves, so editing one field
    /// does not mark the untouched one. Once both are set, both boxes turn On only if length and
    /// match pass; "abcd" and "abce" turn both Off.
    /// </summary>
    private void CheckPasswordsEquals()
    {
        if (passwordBoxReg.State == CheckboxState.Unknown || confirmPasswordBoxReg.State == CheckboxState.Unknown)
        {
            return;
        }
        if (isRegPasswordValid && isRegConfirmPasswordValid)
        {
            passwordBoxReg.SetState(CheckboxState.On);
            confirmPasswordBoxReg.SetState(CheckboxState.On);
        }
        else
        {
            passwordBoxReg.SetState(CheckboxState.Off);
            confirmPasswordBoxReg.SetState(CheckboxState.Off);
        }
    }

    public void OnValueChangedFullNameReg()
    {
        CheckInputDataReg();
    }

    /// <summary>
    /// Uses checkbox states for email and both passwords but checks the name length directly, so
    /// the button follows the last finished edit of each password field.
    /// </summary>
    public void CheckInputDataReg()
    {
        if (checkBoxMailReg.State == CheckboxState.On
            && passwordBoxReg.State == CheckboxState.On
            && confirmPasswordBoxReg.State == CheckboxState.On
            && isRegFullNameValid)
        {
            registerationButton.interactable = true;
        }
        else
        {
            registerationButton.interactable = false;
        }
    }

    /// <summary>
    /// On a hit it shows a message that CloseStaffMessage hides after two seconds.
    /// </summary>
    public bool HasEmptyFieldsRegistration()
    {
        if (String.IsNullOrEmpty(eMailFieldReg.text) || String.IsNullOrEmpty(passwordFieldReg.text) || String.IsNullOrEmpty(fullNameFieldReg.text))
        {
            ShowMessageAboutEmptyFields();
            return true;
        }
        return false;
    }

    //-----Authorization-----

    public void ShowAuthorizationWindow()
    {
        AudioManager.ClickSound();
        SetAuthButtonToolTipText();
        SetActiveAuthWindow(true);
    }

    public void CloseAuthorizationWindow()
    {
        AudioManager.ClickSound();
        SetActiveAuthWindow(false);
        // Clearing here also resets registration and login fields, since ClearFields covers every
        // form.
        ClearFields();
    }

    protected virtual void SetActiveAuthWindow(bool show)
    {
        authWindow.SetActive(show);
    }

    public void OnAuthTeacher() // from authorization button
    {
        AudioManager.ClickSound();
        // Only emptiness is checked here; the remaining rules act through the auth button's
        // interactable state.
        if (HasEmptyFieldsAuth())
            return;
        AuthTeacher();
    }

    /// <summary>
    /// Adds an existing account without isNew. On success, with AuthTeacherToggle on it logs in as
    /// that teacher, and windows close only if that login succeeds; otherwise it refetches and
    /// closes the window after the refetch.
    /// </summary>
    public void AuthTeacher()
    {
        LoadingProgress.isOn = true;
        LoadingProgress.instance.StaffRedMessageShow(true, SEND);
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            SetInternetDependencies(internetConnect);
            if (!internetConnect)
            {
                LoadingProgress.instance.StaffRedMessageShow(false, SEND_FAIL);
                return;
            }
            AddTeacher(
                new AddTeacherRequest() { username = eMailFieldAuth.text, password = passwordFieldAuth.text, name = fullNameFieldAuth.text },
                () =>
                {
                    if (AuthTeacherToggle.isOn)
                    {
                        LoginWithTeacher(eMailFieldAuth.text, passwordFieldAuth.text, fullNameFieldAuth.text);
                    }
                    else
                    {
                        GetTeachers(() =>
                        {
                            SetActiveAuthWindow(false);
                            ClearFields();
                        });
                    }
                    // The AttachTeacher event is added after either branch starts, not after it
                    // completes.
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.AttachTeacher, eMailFieldAuth.text + " " + fullNameFieldAuth.text);
                });
        }, noInternetWindow);
    }

    private void SetAuthButtonToolTipText()
    {
        if (authButtonToolTip == null) return;
        // Passes GetAuthButtonToolTipText as a delegate rather than a fixed string.
        authButtonToolTip.SetDisableText(GetAuthButtonToolTipText);
    }

    /// <summary>
    /// Same first-failure order as the registration tooltip: email, then password, then name.
    /// </summary>
    private string GetAuthButtonToolTipText()
    {
        if (!IsAuthMailValid())
        {
            return LanguageControl.languagecontrol.GetbyIndex(EMAIL_NOT_VALID_TOOLTIP);
        }
        if (!isAuthPasswordValid)
        {
            return GetToolTipTextAboutEmptyField(PASSWORD_FIELD_NAME);
        }
        if (!isRegFullNameValid)
        {
            return GetToolTipTextAboutEmptyField(FULLNAME_FIELD_NAME);
        }
        return LanguageControl.languagecontrol.GetbyIndex("authorization_9");
    }

    /// <summary>
    /// Unlike EndEditEMailReg, the email is not trimmed. Online it only recomputes the auth button;
    /// offline it shows a not-checked message and returns without recomputing.
    /// </summary>
    public virtual void EndEditMailAuth()
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            SetInternetDependencies(internetConnect);
            if (internetConnect == false)
            {
                LoadingProgress.instance.RedProgramMessageShow(EMAIL_NOT_CHECKED, null, 3f);
                checkBoxMailReg.SetState(CheckboxState.Off);
                return;
            }
            LoadingProgress.isOn = false;

            //проверка валидности введенных данных		
            CheckInputDataAuth();
        }, null);
    }

    /// <summary>
    /// Recomputed from the field texts each time, with no checkbox state involved.
    /// </summary>
    public void CheckInputDataAuth()
    {
        if (IsAuthMailValid() && isAuthPasswordValid && isAuthFullNameValid)
        {
            authButton.interactable = true;
        }
        else
        {
            authButton.interactable = false;
        }
    }

    public bool HasEmptyFieldsAuth()
    {
        if (String.IsNullOrEmpty(eMailFieldAuth.text) || String.IsNullOrEmpty(passwordFieldAuth.text) || String.IsNullOrEmpty(fullNameFieldAuth.text))
        {
            ShowMessageAboutEmptyFields();
            return true;
        }
        return false;
    }

    //-----Add-----

    public void AddTeacher(AddTeacherRequest request, Action callback)
    {
        // Serializes the request with JsonUtility and POSTs it to TEACHER_URL. On success it
        // clears progress, shows a green message and runs callback. On failure callback does not
        // run and the server details go to a red message, with the staff message also hidden for
        // connection errors.
        var json = JsonUtility.ToJson(request);
        Statistics.statistics.SendInThreadPool<BaseResponse>(new ApiCall<BaseResponse>(
            TEACHER_URL,
            HttpMethod.POST,
            json,
            (res) =>
            {
                LoadingProgress.isOn = false;
                LoadingProgress.instance.StaffRedMessageShow(false);
                ConnectionStatus.Instance.ShowGreenMessage("ok");
                callback?.Invoke();
            },
            (noOk, status) =>
            {
                LoadingProgress.isOn = false;
                if (status == ResponseParser.BadResponseStatus.ConnectionError)
                {
                    LoadingProgress.instance.StaffRedMessageShow(false);
                }
                ConnectionStatus.Instance.ShowRedMessage(noOk.details);
            })
        );

    }

    //Change Name
    public void ChangeTeacherName(string request)
    {
        // The request string is sent unchanged as the PUT body. Success refetches the list;
        // failure is only logged with its localized message.
        LoadingProgress.isOn = true;
        LoadingProgress.instance.RedProgramMessageShow(PROCESSING, null, 3f);
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            SetInternetDependencies(internetConnect);
            if (!internetConnect)
            {
                LoadingProgress.instance.RedProgramMessageShow(SEND_FAIL, null, 3f);
                return;
            }

            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPool<BaseResponse>(new ApiCall<BaseResponse>(
                TEACHER_URL,
                HttpMethod.PUT,
                request, (response) =>
                {
                    LoadingProgress.isOn = false;
                    GetTeachers(null);
                    LoadingProgress.instance.StaffRedMessageShow(false);
                    LoadingProgress.instance.GreenProgramMessageShow(DATA_UPDATED, 3f);
                },
                (resp, status) =>
                {
                    LoadingProgress.isOn = false;
                    Debug.LogError("Teacher name not put" + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(resp.details)));
                }
            ));

        }, null);
    }

    //Remove
    public async void RemoveTeacher(TeacherData teacherData)
    {
        // When the teacher being removed is the current worker, it first logs back into the user's
        // own account with an empty password and stops if that fails, so this finishes before the
        // delete request. Being async void, callers cannot await it.
        if (OfflineLicenseController.Worker.Equals(teacherData.Email))
        {
            bool success = await Login(OfflineLicenseController.Username, String.Empty);
            if (!success)
            {
                Debug.LogError("Failed exit from teacher account: " + teacherData.Email);
                return;
            }
        }

        LoadingProgress.isOn = true;
        LoadingProgress.instance.RedProgramMessageShow(PROCESSING, null, 3f);
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            SetInternetDependencies(internetConnect);
            if (!internetConnect)
            {
                LoadingProgress.instance.RedProgramMessageShow(SEND_FAIL, null, 3f);
                return;
            }

            LoadingProgress.isOn = true;
            // Deletion is a GET to REMOVE_TEACHER_URL with the email appended unchanged.
            Statistics.statistics.SendInThreadPool<BaseResponse>(new ApiCall<BaseResponse>(
                REMOVE_TEACHER_URL + teacherData.Email,
                HttpMethod.GET,
                (response) =>
                {
                    LoadingProgress.isOn = false;
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.DetachedTeacher, teacherData.Email + " " + teacherData.Name);
                    // Refreshes only while the main window is open; otherwise Teachers keeps the
                    // removed entry until the next fetch.
                    if (Showed)
                    {
                        GetTeachers(null);
                    }
                },
                (resp, status) =>
                {
                    LoadingProgress.isOn = false;
                    string message = ConnectionStatus.ConvertErrorToMessage(resp.details);
                    // Only connection errors reach the user; other failures are logged with their
                    // localized message.
                    if (status == ResponseParser.BadResponseStatus.ConnectionError)
                    {
                        ConnectionStatus.Instance.ShowRedMessage(resp.details);
                    }
                    Debug.LogError("Not success RemoveTeacher details: " + LanguageControl.languagecontrol.GetbyIndex(message));
                }
            ));

        }, null);
    }

    /// <summary>
    /// Opens with an editable, empty email field and the footnote shown, unlike
    /// ShowLoginWindowIfUserExists.
    /// </summary>
    public void ShowLoginWindow()
    {
        footnote.SetActive(true);
        SetActiveLoginWindow(true);
        eMailFieldLogin.interactable = true;
        eMailFieldLogin.text = "";
    }

    public void CloseLoginWindow()
    {
        AudioManager.ClickSound();
        SetActiveLoginWindow(false);
        // Clears only the password; the email text stays.
        passwordFieldLogin.text = "";
    }

    protected virtual void SetActiveLoginWindow(bool show)
    {
        loginWindow.SetActive(show);
    }

    /// <summary>
    /// Login needs a valid email and a non-empty password; password restore needs only a valid
    /// email. Each button's text dims along with its interactable state.
    /// </summary>
    public void LoginFieldsChanged()
    {
        var emailValid = IsLoginMailValid();
        var passwordNotEmpty = !string.IsNullOrEmpty(passwordFieldLogin.text);
        SetButtonInteractable(loginButton, loginButtonText, emailValid && passwordNotEmpty);
        SetButtonInteractable(restorePasswordButton, restorePasswordText, emailValid);
    }

    /// <summary>
    /// Only warns when offline; it changes no field or button state.
    /// </summary>
    public virtual void EndEditLogin()
    {
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            if (internetConnect == false)
            {
                LoadingProgress.instance.RedProgramMessageShow(EMAIL_NOT_CHECKED, null, 3f);
            }
        }, null);
    }

    protected virtual void SetButtonInteractable(Button button, Text buttonText, bool interactable)
    {
        button.interactable = interactable;
        buttonText.color = interactable ? ENABLED_COLOR : DISABLED_COLOR;
    }


    /// <summary>
    /// Builds one SchoolLoginRequest per product in AuthorizationController.Instance.Products and
    /// sends them in a single multi-product login. It succeeds if any result is ok; when none are,
    /// the details of the last failed result are shown. With three products where only the second
    /// logs in, success is true and no red message appears.
    /// </summary>
    private async Task<bool> Login(string email, string password)
    {
        LoadingProgress.isOn = true;
        var products = AuthorizationController.Instance.Products;

        var requests = products.Select((product) => { return SchoolLoginRequest.GetSchoolLoginRequest(email, product.Item1, password); }).ToArray();
        var datas = await AuthorizationController.GetLogin.Login<LicenseRecordResponse, SchoolLoginRequest>(
            new LoginMultipleProductsRequest<SchoolLoginRequest>(requests)
            );

        bool success = false;
        string exceptionMessage = "";
        for (int i = 0; i < products.Length; i++)
        {
            // datas is read by product position; Item1 is the ok flag and Item2 the error
            // response, and a later failure overwrites an earlier message.
            if (!datas[i].Item1)
            {
                exceptionMessage = datas[i].Item2.details;
            }
            else
            {
                success = true;
            }
        }

        if (!success)
        {
            ConnectionStatus.Instance.ShowRedMessage(exceptionMessage, ConnectionStatus.ExсeptionType.Login);
        }
        // Progress is cleared on both outcomes; RemoveTeacher sets it again for its next step.
        LoadingProgress.isOn = false;

        return success;
    }

    public void OnLogin()
    {
        // The empty teacher name only affects the logged event text.
        LoginWithTeacher(eMailFieldLogin.text, passwordFieldLogin.text, "");
    }

    /// <summary>
    /// On success logs LoginTeacher, closes the auth and login windows, clears all fields and
    /// raises ChangeTeacher. On failure it only rechecks the connection to show the send-failed
    /// message when offline; Login has already shown the server error.
    /// </summary>
    private async void LoginWithTeacher(
        string email,
        string password,
        string teacherName)
    {
        bool successfulLogin = await Login(email, password);
        if (successfulLogin)
        {
            EventProcessor.Instance.AddEvent(UserEventType.EventType.LoginTeacher, email + " " + teacherName);
            AfterLoginWithTeacher();
            ChangeTeacherEventExecute();
        }
        else
        {
            InternetChecker.CheckInternetWithCallback((internetConnect) =>
            {
                SetInternetDependencies(internetConnect);
                if (!internetConnect)
                {
                    LoadingProgress.instance.StaffRedMessageShow(false, SEND_FAIL);
                }
                LoadingProgress.isOn = false;
            }, noInternetWindow);
        }
    }

    /// <summary>
    /// Logs back in as OfflineLicenseController.Username with an empty password and raises
    /// ChangeTeacher only on success; the returned bool lets callers react to a failed exit.
    /// </summary>
    public async Task<bool> ExitFromTeacherAccount()
    {
        bool successfulLogin = await Login(OfflineLicenseController.Username, String.Empty);
        if (successfulLogin)
        {
            ChangeTeacherEventExecute();
        }
        return successfulLogin;
    }

    private void AfterLoginWithTeacher()
    {
        // ClearFields also resets the toggle and the registration checkboxes, not only the login
        // and auth fields.
        SetActiveAuthWindow(false);
        SetActiveLoginWindow(false);
        ClearFields();
    }

    /// <summary>
    /// Refetches and opens the login window with the given email only if it is still in the list;
    /// the field is locked unless the email is empty. If the fetch fails nothing opens, since the
    /// callback never runs.
    /// </summary>
    public void ShowLoginWindowIfUserExists(string email)
    {
        footnote.SetActive(false);
        GetTeachers(() =>
        {
            if (Teachers.Any(item => item.Email.Equals(email)))
            {
                SetActiveLoginWindow(true);
                eMailFieldLogin.interactable = string.IsNullOrEmpty(email);
                eMailFieldLogin.text = email;
            }
            else
            {
                LoadingProgress.instance.StaffRedMessageShow(true, TEACHER_DISCONNECTED);
            }
        });
    }



    private void ChangeTeacherEventExecute()
    {
        // Null-conditional, so raising with no subscribers does nothing.
        ChangeTeacher?.Invoke();
    }

    /// <summary>
    /// Only emptiness is checked here; validity acts through the restore button's interactable
    /// state from LoginFieldsChanged.
    /// </summary>
    public void OnRestorePassword()
    {
        AudioManager.ClickSound();
        if (String.IsNullOrEmpty(eMailFieldLogin.text))
        {
            LoadingProgress.instance.RedProgramMessageShow(EMPTY_EMAIL_FIELD, null, 3f);
            return;
        }
        RestorePassword();
    }

    /// <summary>
    /// POSTs the login email with the current game language to CREATE_TOKEN after closing the staff
    /// message. Failures other than connection errors only clear the progress flag.
    /// </summary>
    private void RestorePassword()
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            SetInternetDependencies(internetConnect);
            if (!internetConnect)
            {
                LoadingProgress.instance.StaffRedMessageShow(false, SEND_FAIL);
                return;
            }

            LoadingProgress.instance.CloseMessage();
            var dataToken = new InternationalValueTO()
            {
                value = eMailFieldLogin.text,
                language = SettingsController.GameSettings._language.ToString()
            };
            var json = JsonUtility.ToJson(dataToken);
            Statistics.statistics.SendInThreadPool<BaseResponse>(new ApiCall<BaseResponse>(
                CREATE_TOKEN,
                HttpMethod.POST,
                json,
                (resp) =>
                {
                    ConnectionStatus.Instance.ShowGreenMessage("restore email send");
                    LoadingProgress.isOn = false;
                },
                (resp, status) =>
                {
                    LoadingProgress.isOn = false;
                    if (status == ResponseParser.BadResponseStatus.ConnectionError)
                    {
                        ConnectionStatus.Instance.ShowRedMessage(resp.details);
                    }
                })
            );

        }, noInternetWindow);
    }
    //-----Other-----
    private string GetToolTipTextAboutEmptyField(string field)
    {
        // With PASSWORD_LENGTH 3 the text reads TEXT_IN_FIELD «field» TOO_SHORT MIN_LENGTH 3
        // SIMBOLS, each key localized; the number comes from PASSWORD_LENGTH for every field.
        string result = LanguageControl.languagecontrol.GetbyIndex(TEXT_IN_FIELD) + " «"
                        + LanguageControl.languagecontrol.GetbyIndex(field) + "» "
                        + LanguageControl.languagecontrol.GetbyIndex(TOO_SHORT) + " "
                        + LanguageControl.languagecontrol.GetbyIndex(MIN_LENGTH) + " "
                        + string.Format("{0} ", PASSWORD_LENGTH)
                        + LanguageControl.languagecontrol.GetbyIndex(SIMBOLS);
        return result;
    }

    private void ShowMessageAboutEmptyFields()
    {
        LoadingProgress.instance.StaffRedMessageShow(true, EMPTY_FIELDS);
        // The coroutine runs on this MonoBehaviour, so deactivating or destroying its GameObject
        // stops the pending hide.
        StartCoroutine(CloseStaffMessage());
    }

    public void HideStuffMessage()
    {
        LoadingProgress.instance.StaffRedMessageShow(false);
    }

    IEnumerator CloseStaffMessage()
    {
        // Hands CustomWaitForSecondsRealtime a 2-second duration and HideStuffMessage as its
        // callback.
        yield return new CustomWaitForSecondsRealtime(2f, HideStuffMessage);
    }

    /// <summary>
    /// Resets the text of all three forms, turns AuthTeacherToggle back on and sets the
    /// registration checkboxes to Unknown, which CheckPasswordsEquals treats as not yet edited. The
    /// registration button's interactable state is not recomputed here.
    /// </summary>
    private void ClearFields()
    {
        eMailFieldReg.text = "";
        passwordFieldReg.text = "";
        fullNameFieldReg.text = "";
        confirmPasswordFieldReg.text = "";
        eMailFieldLogin.text = "";
        passwordFieldLogin.text = "";
        eMailFieldAuth.text = "";
        passwordFieldAuth.text = "";
        fullNameFieldAuth.text = "";
        AuthTeacherToggle.isOn = true;
        confirmPasswordBoxReg.SetState(CheckboxState.Unknown);
        passwordBoxReg.SetState(CheckboxState.Unknown);
        checkBoxMailReg.SetState(CheckboxState.Unknown);
    }

    /// <summary>
    /// Public wrapper so UI events can play the click sound.
    /// </summary>
    public void ClickSound()
    {
        AudioManager.ClickSound();
    }
}
