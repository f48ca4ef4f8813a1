/*
 * Singleton HUD for the player name, the current quest label, the artifact interface and a
 * text-input dialog. AskForInput sets the title and stores the OK and cancel callbacks that
 * OkInput or CancelInput later run. OkInput rejects text over 21 characters, and when the entered
 * text is blank it also saves the default name. Label and name display act only while
 * ShowQuestLabel is true, and each scene load re-applies label visibility and clears the input
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class QuestGUI : MonoBehaviour
{
    [Header("Info gui"), SerializeField] private Text playersName;
    [SerializeField] private GameObject playersNameBut;

    [Header("Input value window"), SerializeField] private Text inputTitle;
    [SerializeField] private GameObject inputWindow;
	[SerializeField] private CheckboxOnOff inputCheckBox;
    [SerializeField] private InputField inputField;
	

#pragma warning disable 414
    [Header("Quest label UI"), SerializeField] private List<Text> questLabels;
    [SerializeField] private GameObject questLabelBut;
    [SerializeField] private GameObject dailyQuestLabelBut;
#pragma warning restore 414 

    [Header("Artifact interface"), SerializeField] private ArtifactInterface artifactInterface;

    private Action<string> _okCallback;
    private Action _cancelCallback;

    #region Properties

    public bool InputWindowShowed => inputWindow.activeSelf;

    /// <summary>
    /// True when the version enables quest labels, or in arcade mode while a high-priority quest
    /// exists and is not hidden.
    /// </summary>
    private bool ShowQuestLabel => VersionController.Instance.ShowQuestLabel || ShowInArcade();

    private bool ShowInArcade()
    {
	    var questContainer = QuestController.Instance.GetHighPriorityQuest();
	    return LevelController.isArcade && questContainer != null && !questContainer.Data.hidden;
    }

    public string QuestLabel 
    { 
        // Reads the first Text only; the labels all hold the same value because the setter writes
        // every one. First throws if the list is empty.
        get => questLabels.First().text;
        set => questLabels.ForEach(text => text.text = value);
    }

    public string Name
    {
        get => playersName.text;
        private set => playersName.text = value;
    }

    public static QuestGUI Instance { get; private set; }
    #endregion

    /// <summary>
    /// Localization key of the name used when the player gives none.
    /// </summary>
    public const string DEFAULT_PLAYER_NAME_ID = "quest_label_4";

    #region MonoBehaviour
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoad;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoad;
    }
    #endregion

    public void OnSceneLoad(Scene scene, LoadSceneMode loadMode)
    {
	    if (ShowQuestLabel)
        {
            // The button is shown only for a non-empty label that is not the localized
            // "quest_label_16" text.
            questLabelBut.SetActive(!string.IsNullOrEmpty(QuestLabel));
            if (QuestLabel == LanguageControl.languagecontrol.GetbyIndex("quest_label_16"))
                questLabelBut.SetActive(false);

        }
        else 
        {
            playersNameBut.SetActive(false);
            questLabelBut.SetActive(false);
            // Without quest labels, the artifact interface is shown only in arcade levels.
            artifactInterface.Show(LevelController.isArcade);
        }
        inputField.text = "";
    } 

    public void Show(bool state)
    {
        if (!ShowQuestLabel)
        {
            return;
        }
        playersNameBut.SetActive(state);
        questLabelBut.SetActive(state);
    }

    #region Input window control

    public void ShowInput(bool state)
    {
        inputWindow.SetActive(state);
        if(!state)
        {
            return;
        }
        inputField.Select();
        inputField.ActivateInputField();
    }

    public void ShowInput()
    {
        ShowInput(true);
    }

    public void CancelInput()
    {
        ShowInput(false);
        _cancelCallback?.Invoke();
    }
        
    public void OkInput()
    {
	    // When the text is too long, a red message is shown and the window stays open, so no
	    // callback runs.
	    if (inputField.text.Length > 21)
	    {
		    LoadingProgress.instance.RedProgramMessageShow("interface_label_305");
		    return;
	    }
	    ShowInput(false);

        // Invalid text, or a missing OK callback, is treated as a cancel.
        if (isInputValid && _okCallback != null)
            _okCallback.Invoke(inputField.text);
        else 
            _cancelCallback?.Invoke();

        // A blank entry, for example "   ", also stores and saves the localized default name,
        // after the callbacks have run.
        if (String.IsNullOrEmpty(inputField.text.Replace(" ", "")))
        {
            SetPlayerName(LanguageControl.languagecontrol.GetbyIndex(DEFAULT_PLAYER_NAME_ID));
        }
    }

    public void OnInputFieldEdit()
    {
	    inputCheckBox.SetState(isInputValid ? CheckboxState.On : CheckboxState.Off);
    }
	/// <summary>
	/// Valid means 1 to 21 characters with at least one non-space; "   " fails, as does a
	/// 22-character name.
	/// </summary>
	public bool isInputValid => !string.IsNullOrEmpty(inputField.text) && inputField.text.Length <= 21 && !string.IsNullOrEmpty(inputField.text.Replace(" ", ""));

    public void AskForInput (string titleId, Action<string> okCallback, Action cancelCallback)
    {
        inputTitle.text = LanguageControl.languagecontrol.GetbyIndex(titleId);
        _okCallback = okCallback;
        _cancelCallback = cancelCallback;
        ShowInput();

	}
    #endregion

    public void SetPlayerName(string name = "")
    {
        // Null or empty becomes the localized default name before it is shown, stored as the
        // nickname and saved.
        if (string.IsNullOrEmpty(name))
            name = LanguageControl.languagecontrol.GetbyIndex(DEFAULT_PLAYER_NAME_ID);
        ShowPlayerName(name);
        SaveController.Instance.GameDataContainer.SetNickname(name);
        SaveController.Instance.SaveObject();
    }

    public void SetSavedPlayerName()
    {
        ShowPlayerName( SaveController.Instance.GameDataContainer.PlayerData.nickname);
    }

    public void ShowPlayerName(string name)
    {
        // An empty name hides both the name button and the artifact interface.
        playersNameBut.SetActive(!string.IsNullOrEmpty(name));
        Name = name;
        artifactInterface.Show(!string.IsNullOrEmpty(name));
        
    }

    public string CheckPlayerName()
    {
        if(string.IsNullOrEmpty(Name))
            return "";
        return Name;
	}

    public void SetCurrentQuestLabel(string label = null)
    {
        if (!ShowQuestLabel)
        {
            return;
        }
        questLabelBut.SetActive(!string.IsNullOrEmpty(label));
        // The literal text "key not found" also hides the button, though the label is still stored
        // below.
        if (label == "key not found")
        {
            questLabelBut.SetActive(false);
        }

        // With no high-priority container, the null-conditional yields null and the daily marker
        // is hidden.
        dailyQuestLabelBut.SetActive(QuestController.Instance.GetHighPriorityQuestContainer()?.PriorityQuest == QuestController.QuestType.DailyQuest);
        QuestLabel = label;
    }

    public void LoadDeckAI(string tag)
    {
        artifactInterface.LoadDeck(tag);
    }

    public void CheckForPiecesAI()
    {
        artifactInterface.CheckForPieces();
    }
}
