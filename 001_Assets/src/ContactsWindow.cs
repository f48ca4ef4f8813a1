/*
 * A window that shows support or manager contacts, with all text taken from LanguageControl by
 * key. Show fills the caption, phone and email for the chosen group and then opens the base
 * window. The copy methods put a label's current text on the clipboard and show a localized
 * confirmation through ConnectionStatus. The window hides itself when authorization completes,
 * subscribing in Awake and unsubscribing in OnDestroy.
 */
using Authorization;
using UnityEngine;
using UnityEngine.UI;

public class ContactsWindow : Window
{
    [SerializeField]
    private Text caption;
    [SerializeField]
    private Text phoneText;
    [SerializeField]
    private Text whatsAppText;
    [SerializeField]
    private Text emailText;
    [SerializeField]
    private Text taldaniaURL;

    /// <summary>
    /// These are localization keys passed to GetbyIndex, not display text.
    /// </summary>
    private const string SUPPORT_LABEL = "interface_label_646";
    private const string MANAGERS_LABEL = "interface_label_645";
    private const string SUPPORT_PHONE = "support_phone_number";
    private const string MANGERS_PHONE = "manager_phone_number";
    private const string SUPPORT_EMAIL = "support_email";
    private const string MANAGERS_EMAIL = "manager_email";
    private const string PHONE_COPIED = "phone_copied";
    private const string EMAIL_COPIED = "email_copied";
    private const string URL_COPIED = "url_copied";

    void Awake()
    {
        AuthorizationController.Instance.AuthorizeCompleted += OnAuthorize;
    }

    void OnDestroy()
    {
        AuthorizationController.Instance.AuthorizeCompleted -= OnAuthorize;
    }

    public void CopyToClipBoardPhone()
    {
        phoneText.text.CopyToClipboard();
        ConnectionStatus.Instance.ShowMessage(true, LanguageControl.languagecontrol.GetbyIndex(PHONE_COPIED));
    }

    public void CopyToClipBoardWhatsApp()
    {
        whatsAppText.text.CopyToClipboard();
        // WhatsApp reuses the phone-copied confirmation.
        ConnectionStatus.Instance.ShowMessage(true, LanguageControl.languagecontrol.GetbyIndex(PHONE_COPIED));        
    }

    public void CopyToClipBoardEmail()
    {
        emailText.text.CopyToClipboard();
        ConnectionStatus.Instance.ShowMessage(true, LanguageControl.languagecontrol.GetbyIndex(EMAIL_COPIED));
    }

    public void CopyToClipBoardURL()
    {
        taldaniaURL.text.CopyToClipboard();
        ConnectionStatus.Instance.ShowMessage(true, LanguageControl.languagecontrol.GetbyIndex(URL_COPIED));
    }

    public void Show(bool showManagers = false)
    {
        // Without a window object nothing is filled or shown.
        if (window == null)
            return;

        if (showManagers)
        {
            caption.text = LanguageControl.languagecontrol.GetbyIndex(MANAGERS_LABEL);
            phoneText.text = LanguageControl.languagecontrol.GetbyIndex(MANGERS_PHONE);
            emailText.text = LanguageControl.languagecontrol.GetbyIndex(MANAGERS_EMAIL);
        }
        else
        {
            caption.text = LanguageControl.languagecontrol.GetbyIndex(SUPPORT_LABEL);
            phoneText.text = LanguageControl.languagecontrol.GetbyIndex(SUPPORT_PHONE);
            emailText.text = LanguageControl.languagecontrol.GetbyIndex(SUPPORT_EMAIL);
        }

        // The WhatsApp and URL labels keep their existing text; only the caption, phone and email
        // change with the group.
        base.Show();
    }

    /// <summary>
    /// Fixed-argument entry points to Show.
    /// </summary>
    public void ShowSupport()
    {
        Show(false);
    }

    public void ShowManagers()
    {
        Show(true);
    }

    private void OnAuthorize()
    {
        Hide();
    }

    /// <summary>
    /// Opens whatever the URL label currently displays.
    /// </summary>
    public void OnGoToTaldaniaSiteClicked()
    {
        Application.OpenURL(taldaniaURL.text);
    }

}
