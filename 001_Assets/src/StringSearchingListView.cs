/*
 * Lists local voice-over strings as speech choice items, filtered by the text typed into
 * inputFilter. Editing the filter installs a predicate, and its setter reloads all strings from
 * TaskEditor. The list is then rebuilt from scratch and the task editor's speech choice is reset
 * to null. The slider and binding hooks are left empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Naurasha;

public class StringSearchingListView : FilteredListView<string>
{
    public readonly List<SpeechChoseGUI> CurrentSpeeches = new List<SpeechChoseGUI>();

    [SerializeField] protected InputField inputFilter;
    [SerializeField] protected GameObject taskPrefab;

    public override System.Predicate<string> Predicate
    {
        get => _predicate;

        set
        {
            _predicate = value;
            UpdateList();
        }
    }

    public override List<object> DataElements
    {
        get => _dataElements;

        set
        {
            _allElements = value.Cast<string>().ToList();
            if(CurrentSpeeches.Count != 0)
            {
                foreach(SpeechChoseGUI spc in CurrentSpeeches)
                {
                    Destroy(spc.gameObject);
                }
                CurrentSpeeches.Clear();
            }
            if(_placeHolder != null)
            {
                // The placeholder reflects the unfiltered list, so it stays hidden when a filter
                // matches nothing.
                _placeHolder.SetActive(_allElements == null || _allElements.Count == 0);
            }
            Filter();
            foreach(string spc in _dataElements)
            {
                GameObject speechInstance = Instantiate(taskPrefab, transform);
                CurrentSpeeches.Add(speechInstance.GetComponent<SpeechChoseGUI>());
                CurrentSpeeches[CurrentSpeeches.Count - 1].SetData(spc);
            }
            _slider.value = 1f;
            // The slider starts at 1 and appears only when more than 4 items remain after
            // filtering.
            _slider.gameObject.SetActive(CurrentSpeeches.Count > 4);
        }
    }

    protected override void SetUp(int num = 1) { }

    public override void OnSliderMoves() { }

    public override int Position
    {
        get => _position;
        set => _position = value;
    }

    protected override void Bind(int pos)
    {
    }

    #region Public methods
    public void UpdateList()
    {
        DataElements = TaskEditor.Instance.LocalVoiceOver.Cast<object>().ToList();
        TaskEditor.Instance.ChooseSpeechFor(null);
    }

    public void OnFilterEdit()
    {
        Predicate = obj =>
        {
            // string.Contains is ordinal and case sensitive, so if the returned text is "Cab", the
            // filter "ab" matches but "AB" does not. Null entries never match.
            return (obj != null)
            ? LanguageControl.languagecontrol.GetCustomByIndex(obj).Contains(inputFilter.text)
            : false;
        };
    }

    #endregion

}
