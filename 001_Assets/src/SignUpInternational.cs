/*
 * Drives the login, registration and account-maintenance windows. Typed email and password fields
 * are validated into checkbox states, and buttons are enabled only when every required checkbox is
 * On. Login and registration go through AuthorizationController.GetLogin. Username changes,
 * password-reset tokens and verification resends go through Statistics.statistics.SendInThreadPool
 * with success and failure callbacks. LoadingProgress.isOn and the blockedInAuthWindow buttons are
 * shared state: actions usually turn the spinner on and disable buttons, and their callbacks or
 * server-message timers turn it off and re-enable them. Awake registers the instance and
 * subscribes SendVerificationEmail to AuthorizeCompleted, so the verification window can open
 * after authorization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Authorization;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;

public class SignUpInternational : MonoBehaviour, ISignUP
{
    /// <summary>
    /// Reads the shared ISignUP.Instance through an as-cast, so this is null when a different
    /// ISignUP implementation is registered there.
    /// </summary>
    public static SignUpInternational Instance => ISignUP.Instance as SignUpInternational;
    [Header("Login window")] [SerializeField]
    protected GameObject loginWindow;

    [SerializeField] protected GameObject regByHardwareIdButton;
    [SerializeField] protected GameObject goToRegisterWindow;
    [SerializeField] protected InputField eMailFieldLogin;
    [SerializeField] protected InputField passwordFieldLogin;
    [SerializeField] protected Button loginButton;
    [SerializeField] protected Button restorePassButton;
    
    [Header("Registration window")] [SerializeField]
    protected GameObject regWindow;

    [SerializeField] protected InputField eMailField;
    [SerializeField] protected CheckboxOnOff checkBoxeMail;
    [SerializeField] protected InputField passwordField;
    [SerializeField] protected CheckboxOnOff passwordBox;
    [SerializeField] protected InputField confirmPasswordField;
    [SerializeField] protected CheckboxOnOff confirmPasswordBox;
    [SerializeField] protected CheckboxOnOff birthDayCheckBox;
    [SerializeField] protected InputField dayField;
    [SerializeField] protected InputField monthField;
    [SerializeField] protected InputField yearField;
    [SerializeField] protected Toggle checkBoxAgree;
    [SerializeField] protected InputField newLogin;
    [SerializeField] protected GameObject registerButton;

    [Header("Verification window")] [SerializeField]
    protected GameObject verificationWindow;

    [SerializeField] protected Button resetLoginButtonOk;
    [SerializeField] protected GameObject resetLoginButton;
    [SerializeField] protected GameObject resetLoginWindow;
    [SerializeField] protected GameObject titleVerificationWindow;
    [SerializeField] protected GameObject verificationButton;
    [SerializeField] protected GameObject blockedVerification;
    [SerializeField] protected Text quantityChangedLogin;
    [SerializeField] protected GameObject blockedAccountWindow;
    [Space] [SerializeField] protected GameObject noInternetWindow;
    [SerializeField] protected GameObject badRequestWindow;
    [SerializeField] protected GameObject goodRequestWindow;

    [Header("ChangeLoginWithPassword")] [SerializeField]
    private GameObject changeLoginWindowWithPassword;

    [SerializeField] private Button loginWithPassword;
    [SerializeField] protected InputField eMailChangeLoginWithPassword;
    [SerializeField] protected CheckboxOnOff checkBoxEmailChangeLoginWithPassword;
    [SerializeField] protected InputField passwordChangeLoginWithPassword;
    [SerializeField] protected CheckboxOnOff passwordBoxChangeLoginWithPassword;
    [SerializeField] protected InputField confirmPasswordChangeLoginWithPassword;
    [SerializeField] protected CheckboxOnOff confirmPasswordBoxChangeLoginWithPassword;
    /// <summary>
    /// Overwritten as a side effect each time the isBirthDayValid getter parses the date fields.
    /// </summary>
    private DateTime _birthDay;

    /// <summary>
    /// These buttons are toggled together by StateButtonsAfterResponse: disabled while a request
    /// runs, re-enabled when it ends or when a server message window closes.
    /// </summary>
    [Space] [SerializeField] protected List<Button> blockedInAuthWindow;

    /// <summary>
    /// Number of allowed username changes; SendVerificationEmail shows this minus the server's
    /// bounced-change count, e.g. 3 - 1 = 2 remaining.
    /// </summary>
    private const int MAX_QUANTITY_BAD_ACTIONS = 3;
    private const string CHANGE_USERNAME_URL = "/game/change/username";
    private const string CREATE_TOKEN = "/pub/create/token";
    /// <summary>
    /// The trailing slash matters because SendConfirmation appends the language name directly to
    /// this path.
    /// </summary>
    private const string RESEND_URL = "/game/resend/";

    /// <summary>
    /// A second instance is destroyed unless PreloaderContent.outOfAccount is set; in that case the
    /// new one replaces the registered instance and also subscribes in Link.
    /// </summary>
    private void Awake()
    {
        if (ISignUP.Instance != null && !PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
            return;
        }

        ISignUP.Instance = this;
        Link();
    }

    private void Link()
    {
        // Makes SendVerificationEmail run whenever authorization completes.
        Authorization.AuthorizationController.Instance.AuthorizeCompleted += SendVerificationEmail;
    }

    public virtual void EndEditLoginMail()
    {
        CheckLoginInputData();
    }

    public virtual void EndEditLoginPassword()
    {
        CheckLoginInputData();
    }

    /// <summary>
    /// Logging in needs both a valid email and a password of at least three characters, while
    /// restoring the password needs only the valid email.
    /// </summary>
    private void CheckLoginInputData()
    {
        bool isEmail = eMailFieldLogin.text.IsEmailValid();
        bool isPassword = isPasswordValid(passwordFieldLogin.text);
        loginButton.interactable = isEmail && isPassword;
        restorePassButton.interactable = isEmail;
    }


    /// <summary>
    /// Sends one login or registration request for the main product and uses only the first result
    /// tuple. On success it leaves the preloader and shows a green message. On failure it reopens
    /// the login window, prefilled with a username parsed from the response or left empty. Callers
    /// pass the returned flag to CheckProductKey to close the windows.
    /// </summary>
    private async Task<bool> Login(string username, string password, bool isNew)
    {
        LoadingProgress.isOn = true;

        RegisterInternationalRequest testValue = new RegisterInternationalRequest()
        {
            username = username,
            password = password,
            product = AuthorizationController.Instance.MainProduct.Item1,
            isNew = isNew,
            hardware = SerializeSystemInfo.SystemHardware,
            language = GameSettings.InitialLanguage.ToString()
        };

        var temp = new LoginMultipleProductsRequest<RegisterInternationalRequest>(testValue);


        var (isComplete, licenseRecord, login) = (await AuthorizationController.GetLogin.Login<LicenseRecordResponse, RegisterInternationalRequest>(temp)).First();
        if (isComplete)
        {
            PreloaderContent.SetOutOfPreloader(false);
            ConnectionStatus.Instance.ShowGreenMessage("ok");
        }
        else
        {
            // Cleared so the reopened login window starts empty unless the response body carries a
            // username.
            username = "";

            // The body is parsed as UsernameResponse, and the red message shown, only when details
            // equals the ResponseCorrect string; any other details keep the empty username.
            if (licenseRecord.details == ResponseParser.BadResponseStatus.ResponseCorrect.ToStringEnum())
            {
                username = JsonConvert.DeserializeObject<UsernameResponse>(login).username;

                ConnectionStatus.Instance.ShowRedMessage(licenseRecord.details, ConnectionStatus.ExсeptionType.Login);
                
            }
            
            Show(true, username);
        }

        LoadingProgress.isOn = false;

        return isComplete;
    }

    /// <summary>
    /// Passing false forces the register button off while the request runs. The email is lowercased
    /// before sending. The final CheckInputData re-enables the button if all checkboxes are still
    /// On.
    /// </summary>
    public async void RegisterPressed()
    {
        CheckInputData(false);

        LoadingProgress.isOn = true;
        bool logIn = await Login(eMailField.text.ToLower(), passwordField.text, true); //Регистран логин
        StateButtonsAfterResponse(true);

        CheckProductKey(logIn);
        CheckInputData();
    }

    public async void LoginPressed()
    {   
        AudioManager.ClickSound();
        StateButtonsAfterResponse(false);
        LoadingProgress.instance.CloseMessage();
        bool logIn = await Login(eMailFieldLogin.text, passwordFieldLogin.text, false); //Обычный логин
        StateButtonsAfterResponse(true);

        CheckProductKey(logIn);
    }


    /// <summary>
    /// Sends the hardware id as both username and password, so no typed credentials are needed;
    /// isNew is true as in registration.
    /// </summary>
    public async void RegisterByHardwareId()
    {
        StateButtonsAfterResponse(false);
        bool logIn = await Login(AuthorizationController.HardwareId, AuthorizationController.HardwareId,
            true); //Вход по HardwareId
        StateButtonsAfterResponse(true);

        CheckProductKey(logIn);
    }

    //Смена логина через пароль

    public void ShowChangeLoginWithPassword(Action<bool> callback)
    {
        changeLoginWindowWithPassword.SetActive(true);
    }

    public void HideChangeLoginWithPasswordWindow()
    {
        changeLoginWindowWithPassword.SetActive(false);
    }

    /// <summary>
    /// The button stays disabled until the internet check answers. With no connection, or with an
    /// invalid email, it is re-enabled only if all three change-login checkboxes are On. A valid
    /// email hands off to ChangingUsernameWithPassword, whose callbacks re-enable it.
    /// </summary>
    public void ChangeLoginWithPassword()
    {
        AudioManager.ClickSound();
        LoadingProgress.isOn = true;
        loginWithPassword.interactable = false;

        InternetChecker.CheckInternetWithCallback(async internetConnect =>
        {
            if (!internetConnect)
            {
                loginWithPassword.interactable = CheckDataForChangeLoginWithPassword;
                LoadingProgress.isOn = false;
                return;
            }

            if (eMailChangeLoginWithPassword.text.IsEmailValid())
            {
                ChangingUsernameWithPassword(eMailChangeLoginWithPassword.text, passwordChangeLoginWithPassword.text);
            }
            else
            {
                ShowServerMessage("authorization_label_40", false);
                LoadingProgress.isOn = false;
                loginWithPassword.interactable = CheckDataForChangeLoginWithPassword;
            }
        }, noInternetWindow);
    }


    /// <summary>
    /// Lowercases the new username, matching the lowercasing done in CustomEndEditMail. On failure
    /// the window is set active again so the user can retry with the same fields.
    /// </summary>
    private void ChangingUsernameWithPassword(string userName, string password)
    {
        var request = JsonUtility.ToJson(new InternationalDoubleValueTO()
        {
            value = userName.ToLower(), password = password,
            language = GameSettings.InitialLanguage.ToString()
        });
        Statistics.statistics.SendInThreadPool<BaseResponse>(
            new Statistics.ApiCall<BaseResponse>(CHANGE_USERNAME_URL, Statistics.HttpMethod.POST, request,
                response =>
                {
                    ShowServerMessage("authorization_label_37", true);
                    changeLoginWindowWithPassword.SetActive(false);
                    LoadingProgress.isOn = false;
                    loginWithPassword.interactable = true;
                },
                (notOk, status) =>
                {
                    ConnectionStatus.ConvertErrorToMessage(notOk.details);
                    changeLoginWindowWithPassword.SetActive(true);
                    LoadingProgress.isOn = false;
                    loginWithPassword.interactable = true;
                }));
    }


    public virtual void EndEditEmailChangeLoginWithPassword()
    {
        CustomEndEditMail(eMailChangeLoginWithPassword, checkBoxEmailChangeLoginWithPassword,
            CheckInputDataChangeLogin);
    }

    public void EndPasswordEditChangeLogin()
    {
        CustomEndEditFields(passwordBoxChangeLoginWithPassword,
            () => isPasswordValid(passwordChangeLoginWithPassword.text),
            CheckInputDataChangeLogin);
    }

    public void EndConfirmPasswordEditChangeLogin()
    {
        CustomEndEditFields(confirmPasswordBoxChangeLoginWithPassword,
            () => isConfirmPasswordValid(passwordChangeLoginWithPassword.text,
                confirmPasswordChangeLoginWithPassword.text),
            CheckInputDataChangeLogin);
    }


    /// <summary>
    /// Unknown, which CustomEndEditMail sets while waiting for the internet check, counts as not
    /// ready here just like Off.
    /// </summary>
    private bool CheckDataForChangeLoginWithPassword => checkBoxEmailChangeLoginWithPassword.State ==
                                                        CheckboxState.On &&
                                                        passwordBoxChangeLoginWithPassword.State == CheckboxState.On &&
                                                        confirmPasswordBoxChangeLoginWithPassword.State ==
                                                        CheckboxState.On;

    public void CheckInputDataChangeLogin()
    {
        loginWithPassword.interactable = CheckDataForChangeLoginWithPassword;
    }

    public void ChangeLogin() //Смена логина через токенСброса
    {
        AudioManager.ClickSound();
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(async internetConnect =>
        {
            if (!internetConnect)
            {
                UsernameChangeButtonState(true);
                LoadingProgress.isOn = false;
                return;
            }

            // Only a valid email disables the OK button and sends the request; ChangeUsername's
            // callbacks either close the verification windows or re-enable the button.
            if (newLogin.text.IsEmailValid())
            {
                UsernameChangeButtonState(false);
                ChangeUsername(newLogin.text);
            }
            else
            {
                ShowServerMessage("authorization_label_40", false);
                LoadingProgress.isOn = false;
            }
        }, noInternetWindow);
    }

    /// <summary>
    /// Posts to the same endpoint as ChangingUsernameWithPassword, but the payload carries only the
    /// lowercased name and language, with no password.
    /// </summary>
    public void ChangeUsername(string username)
    {
        var request = JsonUtility.ToJson(new InternationalValueTO()
            {value = username.ToLower(), language = GameSettings.InitialLanguage.ToString()});
        Statistics.statistics.SendInThreadPool<BaseResponse>(
            new Statistics.ApiCall<BaseResponse>(CHANGE_USERNAME_URL, Statistics.HttpMethod.POST, request,
                respOk =>
                {
                    ShowServerMessage("authorization_label_37", true);
                    StateVerificationWindows(false);
                    LoadingProgress.isOn = false;
                },
                (respNoOk, status) =>
                {
                    // A server message is shown only for a refusal (ResponseCorrect). Other failure statuses
                    // just re-enable the button.
                    if (status == ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        ShowServerMessage(ConnectionStatus.ConvertErrorToMessage(respNoOk.details), false);
                    }

                    UsernameChangeButtonState(true);
                    LoadingProgress.isOn = false;
                }));
    }


    /// <summary>
    /// Requests a password-reset token for the login email. An empty field only shows a message,
    /// and that message's closing callback re-enables the auth buttons.
    /// </summary>
    public void ChangePassword()
    {
        AudioManager.ClickSound();
        if (string.IsNullOrEmpty(eMailFieldLogin.text))
        {
            ShowServerMessage("authorization_label_34", false);


            return;
        }

        StateButtonsAfterResponse(false);
        CheckInternetAndChangePassword(eMailFieldLogin.text);
    }

    private void CheckInternetAndChangePassword(string login)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                StateButtonsAfterResponse(true);
                LoadingProgress.isOn = false;
                return;
            }

            LoadingProgress.instance.CloseMessage();
            var request = JsonUtility.ToJson(new InternationalValueTO()
                {value = login, language = GameSettings.InitialLanguage.ToString()});
            Statistics.statistics.SendInThreadPool<BaseResponse>(
                new Statistics.ApiCall<BaseResponse>(CREATE_TOKEN, Statistics.HttpMethod.POST, request,
                    respOk =>
                    {
                        // ShowServerMessage's closing callback re-enables the buttons disabled in
                        // ChangePassword, about three seconds later.
                        ShowServerMessage("authorization_label_33", true);
                        LoadingProgress.isOn = false;
                    },
                    (response, status) =>
                    {
                        // A refusal shows the server message, which re-enables the buttons when it
                        // closes; other failure statuses re-enable them at once.
                        if (status == ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            ShowServerMessage(ConnectionStatus.ConvertErrorToMessage(response.details), false);
                        }
                        else
                        {
                            StateButtonsAfterResponse(true);
                        }

                        LoadingProgress.isOn = false;
                    }));
        }, noInternetWindow);
    }

    /// <summary>
    /// Returns early when OfflineLicenseController.UsernameIsEmail() is true. Otherwise it opens
    /// the verification window with the remaining change count, which can reach 0 (3 - 3). When the
    /// server marks the product blocked, it swaps the verify button for the blocked indicator.
    /// </summary>
    public void SendVerificationEmail()
    {
        if (OfflineLicenseController.UsernameIsEmail())
        {
            return;
        }

        verificationWindow.SetActive(true);

        var (blockedByChanged, quantityBouncedChanged) = AuthorizationController.Instance.GetBouncedMainProduct();

        int getRemainChangedActionCount = MAX_QUANTITY_BAD_ACTIONS - quantityBouncedChanged; //счёт неудачных попыток
        quantityChangedLogin.text = getRemainChangedActionCount.ToString();

        if (!blockedByChanged)
            return;

        verificationButton.SetActive(false);
        blockedVerification.SetActive(true);
    }

    /// <summary>
    /// The window closes right after queuing the GET request, without waiting for it; the callbacks
    /// only clear the spinner and show the outcome.
    /// </summary>
    public void SendConfirmation()
    {
        AudioManager.ClickSound();
        LoadingProgress.isOn = true;

        Statistics.statistics.SendInThreadPool<BaseResponse>(
            new Statistics.ApiCall<BaseResponse>(RESEND_URL + GameSettings.InitialLanguage.ToString(),
                Statistics.HttpMethod.GET,
                resp =>
                {
                    LoadingProgress.isOn = false;
                    ConnectionStatus.Instance.ShowGreenMessage("ok");
                },
                (response, status) =>
                {
                    LoadingProgress.isOn = false;
                    ShowServerMessage(ConnectionStatus.ConvertErrorToMessage(response.details), false);
                }));
        verificationWindow.SetActive(false);
    }

    /// <summary>
    /// Cancelling before authorization calls Statistics.Quit; once authorized it just hides the
    /// window.
    /// </summary>
    public virtual void PressCancelLogin()
    {
        if (!AuthorizationController.Instance.IsAuthorized)
        {
            Statistics.Quit();
        }

        loginWindow.SetActive(false);
    }

    public void PressCancelReg()
    {
        regWindow.SetActive(false);
    }

    public void ShowRegWindow()
    {
        regWindow.SetActive(true);
    }

    /// <summary>
    /// With state true the login field is prefilled. The hardware-id button appears only when
    /// outOfAccount is set and the username is not an email, and the register link appears in every
    /// other case, so exactly one shows. For example, outOfAccount with an empty username shows the
    /// hardware-id button.
    /// </summary>
    public void Show(bool state, string username = "")
    {
        if (state)
        {
            SetUsername(username);
            var check = username.IsEmailValid();
            regByHardwareIdButton.SetActive(PreloaderContent.outOfAccount & !check);
            goToRegisterWindow.SetActive(!PreloaderContent.outOfAccount | check);
        }
        else
        {
            AudioManager.ClickSound();
        }

        loginWindow.SetActive(state);
    }

    public void Close()
    {
        loginWindow.SetActive(false);
        regWindow.SetActive(false);
    }

    public void SetUsername(string username)
    {
        eMailFieldLogin.text = username;
    }

    /// <summary>
    /// Refreshes the register button first, then closes both windows only when the login succeeded.
    /// </summary>
    public void CheckProductKey(bool isReady)
    {
        CheckInputData();
        if (isReady)
            Close();
        else
            Debug.Log("Error");
    }

    /// <summary>
    /// The button is enabled only when the email, password and confirmation checkboxes are On, the
    /// agreement toggle is on and forceDisable is true; passing false always disables it. The
    /// birthday checkbox is not part of this condition.
    /// </summary>
    public void CheckInputData(bool forceDisable = true)
    {
        if ((checkBoxeMail.State == CheckboxState.On && passwordBox.State == CheckboxState.On &&
             confirmPasswordBox.State == CheckboxState.On && checkBoxAgree.isOn) && forceDisable)
            registerButton.GetComponent<Button>().interactable = true;
        else
            registerButton.GetComponent<Button>().interactable = false;
    }

    public void ResetStateAllButtons()
    {
        StateButtonsAfterResponse(true);
    }
    
    private void StateButtonsAfterResponse(bool state)
    {      
        foreach (var button in blockedInAuthWindow)
        {
            button.interactable = state;
        }
    }

    public void StateVerificationWindows(bool state)
    {
        verificationWindow.SetActive(state);
        resetLoginWindow.SetActive(state);
    }

    public void UsernameChangeButtonState(bool state)
    {
        resetLoginButtonOk.interactable = state;
    }

    /// <summary>
    /// str is a localization key resolved through LanguageControl. The chosen window shows for
    /// three seconds, then the blockedInAuthWindow buttons are re-enabled.
    /// </summary>
    public void ShowServerMessage(string str, bool resOk)
    {
        GameObject window = resOk ? goodRequestWindow : badRequestWindow;
        window.GetComponentInChildren<Text>(true).text = LanguageControl.languagecontrol.GetbyIndex(str);
        StartCoroutine(ServerMessage(window, () => { StateButtonsAfterResponse(true); }));
    }

    /// <summary>
    /// Hides the window and runs the callback once the wait completes.
    /// </summary>
    private IEnumerator ServerMessage(GameObject window, Action callback = null)
    {
        window.SetActive(true);
        yield return new CustomWaitForSecondsRealtime(3, () =>
        {
            window.SetActive(false);
            callback?.Invoke();
        });
    }


    /// <summary>
    /// Sets the checkbox to Unknown and lowercases the field at once, then validates only after the
    /// internet check reports a connection. Without one, the checkbox stays Unknown and
    /// checkDataMethod is not called, so dependent buttons keep their previous state.
    /// </summary>
    public void CustomEndEditMail(InputField field, CheckboxOnOff box, Action checkDataMethod)
    {
        box.SetState(CheckboxState.Unknown);
        field.text = field.text.ToLower();
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                return;
            }

            bool check = field.text.IsEmailValid();
            box.SetState(check ? CheckboxState.On : CheckboxState.Off);
            checkDataMethod.Invoke();
        }, noInternetWindow);
    }

    /// <summary>
    /// Runs synchronously in this order: the validator, then the checkbox state, then the button
    /// check, so the check sees the new state.
    /// </summary>
    public void CustomEndEditFields(CheckboxOnOff box, Func<bool> checkCheckBoxMethod, Action checkInputData)
    {
        var checkBoxState = checkCheckBoxMethod.Invoke() ? CheckboxState.On : CheckboxState.Off;
        box.SetState(checkBoxState);
        checkInputData.Invoke();
    }

    public virtual void EndEditEMail()
    {
        CustomEndEditMail(eMailField, checkBoxeMail, () => { CheckInputData(); });
    }

    public virtual void EndPasswordEdit()
    {
        CustomEndEditFields(passwordBox, () => isPasswordValid(passwordField.text),
            () => { CheckInputData(); });
    }

    public virtual void EndConfirmPasswordEdit()
    {
        CustomEndEditFields(confirmPasswordBox,
            () => isConfirmPasswordValid(passwordField.text, confirmPasswordField.text),
            () => { CheckInputData(); });
    }

    public virtual void EndBithdayEdit()
    {
        CustomEndEditFields(birthDayCheckBox, () => isBirthDayValid, () => { CheckInputData(); });
    }   
    public void ClickSound()
    {
        AudioManager.ClickSound();
    }
    /// <summary>
    /// Length is the only rule: "abc" passes and "ab" fails.
    /// </summary>
    public bool isPasswordValid(string text) => text.Length >= 3;

    /// <summary>
    /// The two texts must match exactly, including case, and the confirmation needs at least three
    /// characters.
    /// </summary>
    public bool isConfirmPasswordValid(string password, string confirmPassword) =>
        confirmPassword.Length >= 3 && password == confirmPassword;

    /// <summary>
    /// Non-numeric fields or an impossible date, such as month 13 or 31 February, throw and yield
    /// false. A parsed date is valid when it is before today and less than 120 years back: today
    /// minus 119 years passes, while exactly 120 or 121 years back fails.
    /// </summary>
    public bool isBirthDayValid
    {
        get
        {
            try
            {
                _birthDay = new DateTime(Convert.ToInt32(yearField.text), Convert.ToInt32(monthField.text),
                    Convert.ToInt32(dayField.text));
                return DateTime.Compare(_birthDay, DateTime.Today) < 0 &&
                       DateTime.Compare(_birthDay.AddYears(120), DateTime.Today) > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
