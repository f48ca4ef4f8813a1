/*
 * Fills a legacy UI Dropdown with localized labels and maps each displayed text back to its data
 * item, so OnClick can turn the selected option into CurrentData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DropDownView :
    MonoBehaviour
{
    public SerializableData CurrentData;

    [SerializeField]
    protected Dropdown dropdown;
    protected readonly Dictionary<string, SerializableData> reverseDictionary = new();

    /// <summary>
    /// The localized text is the dictionary key, so two items whose labels localize to the same
    /// text make Add throw; options already in the dropdown are kept.
    /// </summary>
    protected virtual void SetUp(List<SerializableData> data, Sprite image)
    {
        foreach (var item in data)
        {
            dropdown.options.Add(new Dropdown.OptionData(LanguageControl.languagecontrol.GetbyIndex(item.label), image));

            reverseDictionary.Add(LanguageControl.languagecontrol.GetbyIndex(item.label), item);
            CurrentData.version = 0;
        }
    }

    public virtual void OnClick()
    {
        // Finds the item by the selected option's text, then stores in version the index of the
        // first option showing that item's localized label.
        CurrentData = reverseDictionary[dropdown.options[dropdown.value].text];

        CurrentData.version = dropdown.options.FindIndex((option) => option.text == LanguageControl.languagecontrol.GetbyIndex(CurrentData.label));
    }
}
