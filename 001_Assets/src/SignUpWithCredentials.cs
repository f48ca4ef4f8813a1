/*
 * Runs a single-window email-and-password login. Edits validate the email into a checkbox state
 * and enable the login button only for a valid email plus a password of at least three characters.
 * OK normalizes both fields and sends one login request for the main product. On success the
 * window hides and the logged-in products are announced. On failure the server detail is shown,
 * and for anything but the bad-credentials detail an internet check revalidates the inputs and
 * offers support contacts when offline. A separate path requests a password-restore token for the
 * typed email.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using Authorization;

public class SignUpWithCredentials : MonoBehaviour, ISignUP
{
	[SerializeField]
	private InputField usernameField;
	[SerializeField]
	private CheckboxOnOff usernameCheckBox;
	[SerializeField]
	private InputField passwordField;
	[SerializeField]
	private Button loginButton;
	[SerializeField]
	private Text loginButtonText;

    [SerializeField] private Button sendRestoreMailButton;

	[SerializeField]
	private GameObject window;

	[SerializeField] private GameObject noInternetWindow;

	/// <summary>
	/// Static instance of the SignUpWithCredentials class.
	/// </summary>
	public static SignUpWithCredentials Instance { get; protected set; }

	#region UnityMethods
	/// <summary>
	/// The first instance registers itself in both statics. A later one is destroyed unless
	/// PreloaderContent.outOfAccount is set, in which case it replaces the registered instance.
	/// </summary>
	protected virtual void Awake()
	{
		if (Instance == null)
        {
            ISignUP.Instance = Instance = this;
            return;
        }

        if (PreloaderContent.outOfAccount == false)
        {
            Destroy(gameObject);
            return;
        }

        ISignUP.Instance = Instance = this;
    }
	#endregion

	#region validateInputMethods

	public void EndEditLogin()
	{
		CheckLoginInputData();
        sendRestoreMailButton.interactable = true;
	}

	public void EndEditPassword()
	{
		CheckLoginInputData();
	}

	/// <summary>
	/// Carriage returns, newlines and tabs are stripped from both fields before validation and
	/// before sending.
	/// </summary>
	private static readonly char[] forbiddenSymbols = {'\r', '\n', '\t'};

	/// <summary>
	/// Validates a normalized copy only; the field text itself is rewritten later, in
	/// EndEditFields.
	/// </summary>
	private void CheckLoginInputData()
	{
		var login = usernameField.text.RemoveMultiplyWhiteSpaces().RemoveChars(forbiddenSymbols).Trim();
		bool loginValid = IsMailValid(login);
		bool passwordValid = IsPasswordValid(passwordField.text);
		SetLoginButtonState(loginValid && passwordValid);
	}

	private UnityEngine.Color32 ENABLED_COLOR = new UnityEngine.Color32(255, 255, 255, 255);
	/// <summary>
	/// Same white with alpha 128 of 255, dimming the label while the button is disabled.
	/// </summary>
	private UnityEngine.Color32 DISABLED_COLOR = new UnityEngine.Color32(255, 255, 255, 128);

	
	private void SetLoginButtonState(bool state)
	{
		loginButton.interactable = state;
		loginButtonText.color = state ? ENABLED_COLOR : DISABLED_COLOR;
	}
	
	
	/// <summary>
	/// Also drives the checkbox: empty input gives Unknown, an invalid email gives Off, and a valid
	/// one gives On.
	/// </summary>
	private bool IsMailValid(string email)
	{
		if (email.Length == 0)
		{
			usernameCheckBox.SetState(CheckboxState.Unknown);
			return false;
		}

		if (!email.IsEmailValid())
		{
			usernameCheckBox.SetState(CheckboxState.Off);
			return false;
		}

		usernameCheckBox.SetState(CheckboxState.On);
		return true;
	}

	private bool IsPasswordValid(string text)
	{
		return text.Length >= 3;
	}
	#endregion

	#region fieldsFunctions
	/// <summary>
	/// Writes the normalized, lowercased username and the normalized password back into the fields,
	/// because LoginWithCredentials reads the fields directly.
	/// </summary>
	private void EndEditFields()
	{
        usernameField.text = usernameField.text.RemoveMultiplyWhiteSpaces().RemoveChars(forbiddenSymbols).Trim().ToLower();
        passwordField.text = passwordField.text.RemoveMultiplyWhiteSpaces().RemoveChars(forbiddenSymbols).Trim();
        LoginWithCredentials();
    }
	#endregion

	private const string BAD_CREDENTIALS_EXCEPTION = "class net.example.util.exceptions.BadCredentialsException";

	private async void LoginWithCredentials()
	{
		LoadingProgress.isOn = true;

		LoginRequest testValue = new LoginRequest()
		{
			username = usernameField.text,
			password = passwordField.text,
			product = AuthorizationController.Instance.MainProduct.Item1,
			hardware = SerializeSystemInfo.SystemHardware
		};

		var temp = new LoginMultipleProductsRequest<LoginRequest>(testValue);

		var (isComplete, licenseRecord, login) =
			(await AuthorizationController.GetLogin.Login<LicenseRecordResponse, LoginRequest>(temp)).First();

		LoadingProgress.isOn = false;

		if (isComplete)
		{
			ConnectionStatus.Instance.ShowSuccessMessageRegForKey(AuthorizationController.Instance
				.AllLoggedInProducts.ToList());
			CheckProductKey(true);
		}
		else
		{
			ConnectionStatus.Instance.ShowRedMessage(licenseRecord.details, ConnectionStatus.ExсeptionType.Login);

			// Bad credentials skip the connectivity check, so the button disabled in PressOk stays
			// off until the fields are edited. Any other failure re-runs CheckLoginInputData,
			// which can re-enable the button, and shows support contacts when offline.
			if (licenseRecord.details == BAD_CREDENTIALS_EXCEPTION)
				LoadingProgress.isOn = false;

			else InternetChecker.CheckInternetWithCallback(internetConnect =>
			{
				CheckLoginInputData();
				LoadingProgress.isOn = false;
                if(!internetConnect)
				    ConnectionStatus.Instance.ShowSupportContacts();
			}, noInternetWindow);
		}
	}

	/// <summary>
	/// Normalizes the address the same way as the login field, then rejects an empty or invalid one
	/// with a red message before any request is made.
	/// </summary>
	public void PressSendRestorationMail()
	{
		AudioManager.ClickSound();
		string email = usernameField.text.RemoveMultiplyWhiteSpaces().RemoveChars(forbiddenSymbols).Trim().ToLower();
		if (string.IsNullOrEmpty(email))
		{
            ConnectionStatus.Instance.ShowRedMessage("emptyEmail", ConnectionStatus.ExсeptionType.Default);
			return;
		}

		if (!email.IsEmailValid())
		{
			ConnectionStatus.Instance.ShowRedMessage("invalidEmail", ConnectionStatus.ExсeptionType.Default);
			return;
		}

		SendRestorationMail(email);
    }

	private const string CREATE_TOKEN = "/pub/create/token";
	/// <summary>
	/// The restore button stays disabled after the request is sent; only the no-connection path
	/// re-enables it here, and EndEditLogin enables it again.
	/// </summary>
	private void SendRestorationMail(string email)
    {
		sendRestoreMailButton.interactable = false;
		LoadingProgress.isOn = true;
		InternetChecker.CheckInternetWithCallback(internetConnect =>
		{
			if (!internetConnect)
			{
				sendRestoreMailButton.interactable = true;
				LoadingProgress.isOn = false;
				ConnectionStatus.Instance.ShowRedMessage("not internet connection", ConnectionStatus.ExсeptionType.Default);
				ConnectionStatus.Instance.ShowSupportContacts();
				return;
			}

			LoadingProgress.instance.CloseMessage();
			var request = JsonUtility.ToJson(new InternationalValueTO(){value = email,language = GameSettings.InitialLanguage.ToString()});
			Statistics.statistics.SendInThreadPool<BaseResponse>(
				new Statistics.ApiCall<BaseResponse>(CREATE_TOKEN, Statistics.HttpMethod.POST, request,
					response =>
                    {
                        ConnectionStatus.Instance.ShowGreenMessage("restore email send");
                        ConnectionStatus.Instance.HideContacts();
                        LoadingProgress.isOn = false;
                    },
					(response, status) =>
					{
                        LoadingProgress.isOn = false;
                        ConnectionStatus.Instance.ShowRedMessage(ConnectionStatus.ConvertErrorToMessage(response.details), ConnectionStatus.ExсeptionType.Default);
					}));
		}, noInternetWindow);
	}

	#region publicFunctions
	public virtual void Show(bool state, string username = "")
	{
		window.SetActive(state);
	}

	/// <summary>
	/// A successful login hides the window; a failed one keeps it shown.
	/// </summary>
	public void CheckProductKey(bool isReady)
	{
		window.SetActive(!isReady);
	}

	public void PressCancel()
	{
		Statistics.Quit();
		window.SetActive(false);
	}

	/// <summary>
	/// Returns while the button is disabled, so a second OK cannot send another request before the
	/// current one has been handled.
	/// </summary>
	public void PressOk()
	{
		if (!loginButton.interactable) return;
		LoadingProgress.isOn = true;
		SetLoginButtonState(false);
		LoadingProgress.instance.CloseMessage();
		EndEditFields();
	}
	#endregion
}
