/*
 * Shows a sign-up dialog that checks one product key against every product the authorization
 * controller lists, and sends key-restore requests. PressOk disables the OK button, turns on the
 * loading indicator and calls EndEditProductKey. That method tidies the key text, sends one
 * batched login with a request per product, and treats the key as accepted if any product
 * succeeds. On success it ticks the checkbox, hides the window and reports the accepted products.
 * On failure it shows the failure details and, after an internet check, decides whether OK may be
 * pressed again.
 */
using Authorization;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SignUpWithKeyOnly : MonoBehaviour, ISignUP
{
    /// <summary>
    /// Uses an "as" cast, so this is null when the registered ISignUP is some other implementation.
    /// </summary>
    public static SignUpWithKeyOnly Instance => ISignUP.Instance as SignUpWithKeyOnly;
    [SerializeField] protected InputField productKeyField;
    [SerializeField] protected CheckboxOnOff checkboxProductKey;
    [SerializeField] protected Button okButton;
    [SerializeField] protected Text okButtonText;
    [SerializeField] protected GameObject window;
    [SerializeField] protected GameObject noInternetWindow;

    [Header("Restore Key Window")]
    [SerializeField] protected GameObject restoreKeyWindow;
    [SerializeField] protected InputField restoreKeyField;
    [SerializeField] protected Button sendButton;

    public bool RestoreKeyWindowActive => restoreKeyWindow != null && restoreKeyWindow.activeSelf;

    private const string RESTORE_KEY_URL = "/pub/school/my/restore";
    /// <summary>
    /// Compared with the failure details returned by login, to tell a rejected key apart from other
    /// failures.
    /// </summary>
    private const string UNAUTHORIZED_EXCEPTION = "class net.example.util.exceptions.statuses.UnauthorizedException";
    /// <summary>
    /// Only the alpha changes between the OK text's enabled and disabled colors; RGB comes from the
    /// text's color at Start.
    /// </summary>
    private const float ENABLED_ALPHA = 1f;
    private const float DISABLED_ALPHA = 0.5f;

    private Color enabledTextColor;
    private Color disabledTextColor;

    /// <summary>
    /// Removed from the key after runs of whitespace are collapsed and before trimming.
    /// </summary>
    private static readonly char[] forbiddenSymbols = { '\r', '\n', '\t' };

    protected virtual void Awake()
    {
        // When the out-of-account flag is set, a new instance replaces the registered one;
        // otherwise any later instance destroys its own GameObject.
        if (ISignUP.Instance == null || PreloaderContent.outOfAccount)
            ISignUP.Instance = this;
        else
            Destroy(gameObject);
    }

    private void Start()
    {
        // Until this runs, both colors are default (0,0,0,0), so SetOkButtonState would make the
        // text transparent.
        InitColors();
    }

    public async void EndEditProductKey()
    {
        // The cleaned key is written back into the field, so the text sent and the text shown are
        // the same.
        productKeyField.text = productKeyField.text.RemoveMultiplyWhiteSpaces().RemoveChars(forbiddenSymbols).Trim();

        LoadingProgress.isOn = true;
        var products = AuthorizationController.Instance.Products;

        // Each request pairs the same key with one product's first tuple item and an empty third
        // argument; results are read by the same index as products.
        var loginRequests = new LoginMultipleProductsRequest<SchoolLoginRequest>(products.Select(product => SchoolLoginRequest.GetSchoolLoginRequest(productKeyField.text, product.Item1, "")).ToArray());

        var resultList = await AuthorizationController.GetLogin.Login<LicenseRecordResponse, SchoolLoginRequest>(loginRequests);
        LoadingProgress.isOn = false;

        bool answer = false;
        string failedDetails = "";
        List<string> recordsFB = new List<string>();
        // For products A failing with X, B succeeding and C failing with Y, answer ends true and
        // failedDetails holds Y, the last failure.
        for (int i = 0; i < products.Length; i++)
        {
            if (resultList[i].Item1 == false)
                failedDetails = resultList[i].Item2.details;
            else
            {
                answer = true;
                recordsFB.Add(products[i].Item1);
            }
        }

        CheckProductKey(answer);

        if (!answer)
        {
            ConnectionStatus.Instance.ShowRedMessage(failedDetails, ConnectionStatus.ExсeptionType.Login);

            InternetChecker.CheckInternetWithCallback((internetConnect) =>
            {
                // With a connection and an unauthorized rejection, OK stays disabled until the key
                // is edited; otherwise OK follows whether the field has text, so the user can
                // retry.
                if (internetConnect && failedDetails == UNAUTHORIZED_EXCEPTION)
                    SetOkButtonState(false);
                else
                    OnProductKeyValueChanged();
            }, noInternetWindow);
        }
        else
        {
            ConnectionStatus.Instance.ShowSuccessMessageRegForKey(recordsFB);
        }
    }

    public virtual void Show(bool state, string username = "") => window.SetActive(state);
    public void CloseRestoreKeyWindow() => restoreKeyWindow.SetActive(false);

    public void CheckProductKey(bool isReady)
    {
        checkboxProductKey?.SetState(isReady ? CheckboxState.On : CheckboxState.Off);
        // OK is disabled in both cases; an accepted key also closes the window.
        SetOkButtonState(false);

        window.SetActive(!isReady);
    }

    public virtual void PressCancel()
    {
        // Cancelling without an authorized session quits through Statistics before the window is
        // hidden.
        if (!AuthorizationController.Instance.IsAuthorized)
            Statistics.Quit();

        window.SetActive(false);
    }

    public void RestoreKeyFieldChanged() => sendButton.interactable = !string.IsNullOrEmpty(restoreKeyField.text);

    public void PressSend()
    {
        // Presses while nothing is typed are ignored, because RestoreKeyFieldChanged keeps the
        // button disabled then.
        if (!sendButton.interactable)
            return;

        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((internetConnect) =>
        {
            if (!internetConnect)
            {
                LoadingProgress.isOn = false;
                Debug.LogError("Cannot restore key. Connection not avalible");
                return;
            }

            LoadingProgress.isOn = true;

            // The request holds the entered text, the product ids as a set (duplicates removed)
            // and the first language.
            string requestJSON = JsonConvert.SerializeObject(new RestoreUsernameRequest(restoreKeyField.text, AuthorizationController.Instance.Products
                .Select(product => product.Item1).ToHashSet(), LanguageControl.languagecontrol.GetFirstLanguage()));
            Statistics.ApiCall<BaseResponse> apiCall = new Statistics.ApiCall<BaseResponse>(RESTORE_KEY_URL, Statistics.HttpMethod.POST, requestJSON,
                (BaseResponse response) =>
                {
                    LoadingProgress.isOn = false;
                    ConnectionStatus.Instance.ShowGreenMessage("restore key send");
                    CloseRestoreKeyWindow();
                },
                (BaseResponse response, ResponseParser.BadResponseStatus status) =>
                {
                    LoadingProgress.isOn = false;
                    ConnectionStatus.Instance.ShowRedMessage(response.details, ConnectionStatus.ExсeptionType.RestoreKey);
                });
            // Both callbacks turn off the loading indicator; only success closes the restore
            // window.
            Statistics.statistics.SendInThreadPool(apiCall);
        }, noInternetWindow);
    }

    public void OnProductKeyValueChanged()
    {
        bool isChanges = !string.IsNullOrEmpty(productKeyField.text);

        SetOkButtonState(isChanges);
    }

    protected void SetOkButtonState(bool state)
    {
        okButton.interactable = state;
        okButtonText.color = state ? enabledTextColor : disabledTextColor;
    }

    public virtual void PressOk()
    {
        // The button is disabled next, so a second press made while a login is running is ignored.
        if (!okButton.interactable)
            return;

        SetOkButtonState(false);
        LoadingProgress.isOn = true;
        LoadingProgress.instance.CloseMessage();

        EndEditProductKey();
    }

    public void PasteFromClipboard()
    {
        productKeyField.text = GUIUtility.systemCopyBuffer;
        productKeyField.Select();
    }

    private void InitColors()
    {
        // The colors are built from the text's color at Start, so any later change to its RGB is
        // not picked up.
        enabledTextColor = new Color(
            okButtonText.color.r,
            okButtonText.color.g,
            okButtonText.color.b,
            ENABLED_ALPHA
        );
        disabledTextColor = new Color(
            okButtonText.color.r,
            okButtonText.color.g,
            okButtonText.color.b,
            DISABLED_ALPHA
        );
    }
}
