/*
 * Fills a Text and/or TMP_Text on the same object with the localization of dictionaryIndex and
 * hands itself to CaptionTranslateController. Awake caches the components. Start writes the text
 * and then registers, getting back a serial number that OnDestroy uses to unregister.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CaptionTranslate : MonoBehaviour
{    
    [SerializeField]
    protected string dictionaryIndex;

    /// <summary>
    /// -1 means not yet registered; Start registers only while it is -1 or the controller no longer
    /// holds that number.
    /// </summary>
    private int serialNumber = -1;
    private Text thisText;
    private TMP_Text tmpText;

    protected virtual void Awake()
    {
        thisText = GetComponent<Text>();
        tmpText = GetComponent<TMP_Text>();
    }

    private void Start()
    {                                        
        UpdateText();
        if (serialNumber == -1 || !CaptionTranslateController.Instance.ContainsText(serialNumber))
        {
            CaptionTranslateController.Instance.AddCaptionTranslate(this, out serialNumber);
        }
        else
        {
            Debug.LogError("Failed to add Caption Translate to Contoller, index: " + dictionaryIndex);
        }
    }

    private void OnDestroy()
    {
        CaptionTranslateController.Instance.RemoveCaptionTranslate(serialNumber);
    }

    public virtual void UpdateText()
    {        
        // Both components are written when both exist, and either may be absent.
        string localizedText = dictionaryIndex.GetLocalization();

        if (thisText != null)
        {
            thisText.text = localizedText;
        }
        if (tmpText != null)
        {
            tmpText.text = localizedText;
        }
    }        
}
