/*
 * Drives the project assembly page. Show opens or closes it, pausing or unpausing the mission and
 * its audio, and SetPage picks the finish, welcome or progress view from save data. SetupProgress
 * fills item slots for the current step, records the missing ones, and enables Next only when
 * every item is owned and saved energy meets the project's need. ChangeEnergy is subscribed to
 * reward animations while the page is enabled and refreshes that state. RunArcade stops the
 * current scene's systems and loads the map.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Naurasha;
using UnityEngine;
using UnityEngine.UI;

public class ProjectPageController : MonoBehaviour
{
    [SerializeField] public GameObject window;
    [SerializeField] private GameObject welcomeButton;
    [SerializeField] private GameObject progressWindow;
    [SerializeField] private GameObject finishWindow;
    [SerializeField] private Button finishButton;

    [SerializeField] private ProjectItem[] firstItems;
    [SerializeField] private ProjectItem[] secondItems;
    [SerializeField] private ProjectItem result;

    [SerializeField] private Button enabledNext;
    [SerializeField] private Button disabledNext;
    [SerializeField] private ProjectResultImage completedImage;

    [Header("Energy")] [SerializeField] private Slider energySlider;
    [SerializeField] private Button energyButton;
    [SerializeField] private Hint hint;

    /// <summary>
    /// Set in Awake, so it points at the most recently awakened page.
    /// </summary>
    public static ProjectPageController Instance { get; private set; }
    /// <summary>
    /// Rebuilt on each SetupProgress; ShowAbsent flags every entry in it.
    /// </summary>
    List<ProjectItem> absentItems;
    public bool _isActive;
    private bool HasAllItems;

    /// <summary>
    /// Things with these ids fill secondItems slots; all others fill firstItems.
    /// </summary>
    private readonly HashSet<string> ArtefactIds = new HashSet<string>(new[]
        {"Artefact_4", "Artefact_6", "Artefact_9", "book"});

    private string nextScene => 
        VersionController.Instance.Build == Build.Obolochka
            ? "map_space"
            : "Map";
    
    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        Link();
    }

    public void SetPage()
    {
        // The finish view is used when there is no active project, or in the Taldania build once
        // any project is completed. A negative step index means the project hasn't begun, so only
        // the welcome button is shown.
        if (!SaveController.Instance.GetGameDataFromSave.HasActiveProject ||
            VersionController.Instance.Build == Build.Taldania && SaveController.Instance.GetGameDataFromSave.completedProjects != 0)
        {
            ShowFinish();
            completedImage.SetProject(SaveController.Instance.GetGameDataFromSave.LastCraft);
        }
        else if (SaveController.Instance.GetGameDataFromSave.project.stepIndex < 0)
        {
            welcomeButton.SetActive(true);
        }
        else
        {
            ShowProgress();
        }
    }

    void ShowProgress()
    {
        SetupProgress();
        progressWindow.SetActive(true);
    }

    void ShowFinish()
    {
        welcomeButton.SetActive(false);
        progressWindow.SetActive(false);
        finishWindow.SetActive(true);
    }

    void SetupProjectItem(ProjectItem projectItem, string itemId, int quantityId)
    {
        projectItem.gameObject.SetActive(true);
        projectItem.SetImage($"{itemId}.png");
        projectItem.Has = HasItemInSave(itemId, quantityId);
        if (!projectItem.Has)
            absentItems.Add(projectItem);
    }

    bool HasItemInSave(string itemId, int quantityId)
    {
        // Slot i for a thing counts as owned only when the saved quantity exceeds i; with 2 held
        // and 3 needed, slots 0 and 1 are owned and slot 2 is absent.
        return SaveController.Instance.GetGameDataFromSave.GetThings().FindIndex(thing => thing.itemId == itemId && quantityId < thing.quantity) > -1;
    }

    public int EnergyMax => SaveController.Instance.GetGameDataFromSave.GetProjectEnergy();

    void SetupProgress()
    {
        result.SetImage($"{SaveController.Instance.CurrentProject.CurrentStep.result}.png");
        absentItems = new List<ProjectItem>();
        int firstIndex = 0;
        int secondIndex = 0;
        // The slider is left untouched when the project needs no energy.
        if (SaveController.Instance.GetGameDataFromSave.GetProjectEnergy() > 0)
        {
            energySlider.maxValue = EnergyMax;
            energySlider.value = SaveController.Instance.Energy;
        }

        foreach (var thing in SaveController.Instance.GetGameDataFromSave.GetStepThings())
        {
            // One slot is used per required copy, and indices run on across things, so each array
            // needs a slot for every copy of its group.
            for (int i = 0; i < thing.version; i++)
            {
                if (ArtefactIds.Contains(thing._id))
                {
                    SetupProjectItem(secondItems[secondIndex++], thing._id, i);
                }
                else
                {
                    SetupProjectItem(firstItems[firstIndex++], thing._id, i);
                }
            }
        }

        HasAllItems = absentItems.Count == 0;
        // Next is on only with no absent items and saved energy at least the need; a need of 10
        // with 8 saved keeps it off.
        SetupNextButton(HasAllItems && !(SaveController.Instance.GetGameDataFromSave.GetProjectEnergy() > SaveController.Instance.Energy));
        
        // Slots past the last one used are hidden and reset so items from an earlier step don't
        // linger.
        DisableNotCollected(firstItems, firstIndex);
        DisableNotCollected(secondItems, secondIndex);
    }

    void DisableNotCollected(ProjectItem[] items, int lastCollectedIndex)
    {
        for (int i = lastCollectedIndex; i < items.Length; i++)
        {
            items[i].gameObject.SetActive(false);
            items[i].Has = false;
            items[i].Off();
        }
    }

    void SetupNextButton(bool state)
    {
        enabledNext.gameObject.SetActive(state);
        disabledNext.gameObject.SetActive(!state);
    }

    public void Show(bool state)
    {
        // An open fact is closed first. Outside the Obolochka build, ChangeCallback first drops a
        // specific fact's close callback.
        if (FactGUI.Instance.FactShowed)
        {
            if (VersionController.Instance.Build != Build.Obolochka)
                FactGUINaurasha.Instance.ChangeCallback();

            FactGUI.Instance.OnClickHide();
        }

        window.SetActive(state);
        _isActive = state;
        if (state)
        {
            AudioManager.instance.Play("Enter assembler");
            AudioManager.instance.Play("Assembler Background");
            if (MissionControl.missionControl != null)
            {
                SubtitlesBox.ChangeStateSubs(false);
                MissionControl.missionControl.PauseGame();
                StopAllCoroutines();
            }

            // The page is rebuilt on every open, so it reflects the current save.
            SetPage();
        }
        else
        {
            AudioManager.instance.Stop("Assembler Background");
            if (MissionControl.missionControl != null)
            {
                MissionControl.missionControl.TryUnPauseOnSettingsClose();
            }

            SpeechCashe.speechCashe.Stop();
            // Closing with no active project clears the completed-project image.
            if (!SaveController.Instance.GetGameDataFromSave.HasActiveProject)
                completedImage.SetProject("");
            
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Seen, "ProjectMenu");
        }
    }

    public void Test()
    {
        // Nothing happens when enough cards are held or the test view is already active.
        if (Assets.Scripts.Quests.Quest.enoughCardsQuantity || TestController.Instance.TestGuiView.isActiveAndEnabled)
            return;
        
        TestController.Instance.TestByAvailableTestsByStage();
        if (hint != null)
            hint.DisableHint();
    }

    public void ControlEnergyButton(bool state)
    {
        energyButton.interactable = state;
    }

    public void StepForward()
    {
        // On the last step, the speech plays unless the build is Taldania or a running quest has
        // type "Say". The page is redrawn only if CheckProjectForward succeeds.
        if (SaveController.Instance.GetGameDataFromSave.IsProjectLastStep)
        {
            if (VersionController.Instance.Build != Build.Taldania &&
                QuestController.Instance.RunningQuests.All(quest => quest.Quest.Data.type != "Say"))
            {
                SpeechCashe.speechCashe.Play("maincontrol_speech_75", null);
            }

            AudioManager.instance.Play("Balloon created");
        }

        if (SaveController.Instance.CheckProjectForward())
            SetPage();
    }

    public void ShowAbsent()
    {
        // The energy-short speech plays only outside Taldania, when every item is owned but the
        // slider is below max; otherwise the generic speech plays.
        if (VersionController.Instance.Build != Build.Taldania && energySlider.value < energySlider.maxValue && HasAllItems)
            SpeechCashe.speechCashe.Play("maincontrol_speech_106", null);
        else
            SpeechCashe.speechCashe.Play("maincontrol_speech_73", null);

        foreach (var absentItem in absentItems)
            absentItem.ShowAbsence();
    }

    public void RunArcade()
    {
        finishButton.interactable = false;
        AudioManager.instance.Stop("Assembler Background");
        Boy.Instance.PauseTalking();
        BaseTaskBreaker.instance.Break();
        SceneSensorConnector.instance.ChangeScene();
        QuestController.Instance.FailRunningQuest();
        if (MissionControl.missionControl != null)
            MissionControl.missionControl.UnSubscribe();

        SaveController.Instance.GetGameDataFromSave.SetupThings();
        SceneLoadController.Instance.SetStyle(Style.baloon);
        // The loading text is one of ProjectProgressButton.arcadeLoading's keys, picked at random
        // and localized.
        SceneLoadController.Instance.LoadScene(nextScene, (out string msg) =>
        {
            msg = LanguageControl.languagecontrol.GetbyIndex(ProjectProgressButton.arcadeLoading[Random.Range(0, ProjectProgressButton.arcadeLoading.Length)]);
            return true;
        });
        SceneLoadController.Instance.OnSceneLoaded += PauseController.instance.UnPause;
        SensorEmulatorController.Instance.Hide();
        SpeechCashe.StopAllAudioSources();
    }

    /// <summary>
    /// Exact float comparison; slider values are set from whole-number energy.
    /// </summary>
    bool FullEnergy => energySlider.value == energySlider.maxValue;

    void ChangeEnergy(int amount)
    {
        if (energySlider == null)
            return;

        // The passed amount is ignored; saved energy is re-read. Surplus above max is consumed, so
        // with a max of 10 and 13 saved, 3 is consumed.
        int energy = SaveController.Instance.Energy;
        energySlider.value = energy;
        bool nextState = HasAllItems && FullEnergy;
        SetupNextButton(nextState);
        if (energy > energySlider.maxValue)
            Rewards.Instance.ConsumeEnergy(energy - (int)energySlider.maxValue);

        // An open test view is hidden once the step is complete and energy is full.
        if (TestController.Instance.TestGuiView.isActiveAndEnabled && HasAllItems && FullEnergy)
            TestView.Instance.ShowTestView(false);
    }

    protected void Link()
    {
        // Called from OnEnable and paired with the unsubscribe in OnDisable, so ChangeEnergy runs
        // only while the page is enabled.
        Rewards.Instance.OnEndRewardAnim += ChangeEnergy;
    }

    private void OnDisable()
    {
        Rewards.Instance.OnEndRewardAnim -= ChangeEnergy;
    }
}
