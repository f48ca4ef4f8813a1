/*
 * Base for a titled input field that holds a value of type T. On Awake it sets a localized title,
 * and whenever editing ends it replaces invalid text with the subclass default and raises
 * OnEndEdit with the parsed value. Subclasses supply parsing, validation, clamping and the
 * default.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public abstract class PropertyInputField<T> : MonoBehaviour
{
    [SerializeField]
    protected TMP_InputField inputField;
    [SerializeField]
    protected TMP_Text title;

    [SerializeField]
    protected string titleTranslatedIndex;

    [HideInInspector]
    public UnityEvent<T> OnEndEdit = new UnityEvent<T>();

    private protected void Awake()
    {
        Initialize();
    }

    protected virtual void Initialize()
    {
        string localization = titleTranslatedIndex.GetLocalization();
        // Falls back to the raw key when the localization lookup returns "key not found".
        title.text = localization == "key not found" ? titleTranslatedIndex : localization;

        inputField.onEndEdit.AddListener((_) => 
        {
            // Validation runs before GetValue, so the event is raised only after invalid text has
            // been replaced by the default.
            HandleValueChanged();
            OnEndEdit.Invoke(GetValue());
        });
    }

    protected virtual void HandleValueChanged()
    {
        if (IsValidData())
        {
            return;
        }
        SetDefaultValue();
    }

    public void SetValue(string value)
    {
        inputField.text = value;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public abstract T GetValue();
    public abstract bool IsValidData();
    public abstract T ConvertToValidData();
    public abstract void SetDefaultValue();
}
