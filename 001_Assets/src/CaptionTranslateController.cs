/*
 * Holds a singleton registry of CaptionTranslate objects under generated integer keys, so that
 * UpdateAllTexts can refresh every registered caption together.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CaptionTranslateController : MonoBehaviour
{
    private readonly Dictionary<int, CaptionTranslate> texts = new Dictionary<int, CaptionTranslate>();
    public static CaptionTranslateController Instance { get; private set; }

    public bool ContainsText(int number)
    {
        return texts.ContainsKey(number);
    }
    
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second instance normally destroys itself. When PreloaderContent.outOfAccount is
            // set, the newer instance takes over Instance instead.
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this; 
        }
    }

    public void AddCaptionTranslate(CaptionTranslate captionTranslate, out int generateKey)
    {
        // The new key is one more than the largest key in use. For example, keys {0, 1, 4} give 5.
        // A removed key can come back only if it was the largest.
        generateKey = texts.Count == 0 ? 0 : texts.Keys.Max() + 1;
        texts.Add(generateKey, captionTranslate);
    }

    public void RemoveCaptionTranslate(int serialNumber)
    {
        if (ContainsText(serialNumber))
        {
            texts.Remove(serialNumber);
        }
    }

    public void UpdateAllTexts()
    {
        foreach (var text in texts)
        {
            text.Value.UpdateText();
        }
    }
}
