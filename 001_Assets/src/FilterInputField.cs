/*
 * Filters what the user types into a legacy or TextMeshPro input field, using a FilterTextService
 * built from the assigned config. It writes the filtered text back and plays a negative sound when
 * characters were removed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilterInputField : MonoBehaviour
{
    [SerializeField] private InputField inputField;
    [SerializeField] private TMPro.TMP_InputField tmpInputField;

    [SerializeField] private FilterTextConfig config;

    private const string NEGATIVE_SOUND = "Negative sound";

    private FilterTextService filter;

    private void Awake()
    {
        filter = new FilterTextService(config);
        // Each handler reads the field's current text and ignores the callback argument.
        inputField?.onValueChanged.AddListener((_) =>
        {
            HandleOnValueChangedLegacy();
        });
        tmpInputField?.onValueChanged.AddListener((_) =>
        {
            HandleOnValueChangedTMP();
        });
    }


    private void HandleOnValueChangedLegacy()
    {
        var filteredString = filter.Filter(inputField.text);

        PlayNegativeSoundAfterFiltered(inputField.text, filteredString);
        inputField.text = filteredString;
    }

    private void HandleOnValueChangedTMP()
    {
        var filteredString = filter.Filter(tmpInputField.text);

        PlayNegativeSoundAfterFiltered(tmpInputField.text, filteredString);
        tmpInputField.text = filteredString;
    }

    private void PlayNegativeSoundAfterFiltered(string source, string filtered)
    {
        // Example: with letters and digits allowed but not punctuation, typing "a1!" becomes "a1"
        // and the sound plays; unchanged text stays silent.
        if (source == filtered) return;
        AudioManager.instance.Play(NEGATIVE_SOUND);
    }
}
