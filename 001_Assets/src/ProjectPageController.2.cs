/*
 * Drives the project assembly window. SetPage chooses the finish, welcome or progress view from
 * the saved project, and the progress view lays out one slot per required item unit, with artefact
 * ids in the second row. Next needs every item plus enough energy, and energy changes arrive
 * through onEnergyChanged while the component is enabled. Show opens or closes the window, pausing
 * the mission and registering this page's speeches while it is open. RunArcade fails the running
 * quest, resets saved things and loads the map scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ProjectPageController : MonoBehaviour
{
    [SerializeField] public GameObject window;
    [SerializeField] GameObject welcomeButton;
    [SerializeField] GameObject progressWindow;

    [SerializeField] GameObject finishWindow;
    [SerializeField] Button finishButton;

    [SerializeField] ProjectItem[] firstItems;
    [SerializeField] ProjectItem[] secondItems;
    [SerializeField] ProjectItem result;

    [SerializeField] Button enabledNext;
    [SerializeField] Button disabledNext;

    [SerializeField] ProjectResultImage completedImage;

    /// <summary>
    /// Item ids routed to the secondItems row; all other step things go to firstItems.
    /// </summary>
    readonly HashSet<string> ArtefactIds = new HashSet<string>
    {
        "Artefact_4", "Artefact_6", "Artefact_9", "book"
    };
    
    [Header("Energy")]
    [SerializeField] Slider energySlider;
    [SerializeField] Button energyButton;

    [SerializeField] Hint hint;

    public static ProjectPageController Instance { get; private set; }

    /// <summary>
    /// Scene loaded by RunArcade: map_space for the Obolochka build, Map otherwise.
    /// </summary>
    private string nextScene => VersionController.Instance.Build == Build.Obolochka ? "map_space" : "Map";

    void Awake() {
        Instance = this;
    }
    
    /// <summary>
    /// Speech keys registered in the speech cache while the window is open and removed on close; a
    /// playing speech from this list is stopped on close.
    /// </summary>
    private static readonly List<string> projectSpeeches = new List<string>()
    {
	    "maincontrol_speech_73",
	    "maincontrol_speech_74",
	    "maincontrol_speech_75",
	    "maincontrol_speech_76",
	    "maincontrol_speech_106",
    };

    void OnEnable() {
        Link();
    }

    public void SetPage() {
        // && binds tighter than ||, so the finish view shows when there is no active project, or
        // on the Naurasha build once any project has been completed.
        if (!SaveController.Instance.GetGameDataFromSave.HasActiveProject ||
            VersionController.Instance.Build == Build.Naurasha &&
            SaveController.Instance.GetGameDataFromSave.completedProjects != 0)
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

    private void ShowProgress() {
        SetupProgress();
        progressWindow.SetActive(true);
    }

    private void ShowFinish() {
        welcomeButton.SetActive(false);
        progressWindow.SetActive(false);
        finishWindow.SetActive(true);
    }

    /// <summary>
    /// Slots whose item is missing, rebuilt by each SetupProgress and highlighted by ShowAbsent.
    /// </summary>
    List<ProjectItem> absentItems;
    
    private void SetupProjectItem(
        ProjectItem projectItem,
        string itemId,
        int quantityId)
    {
        projectItem.gameObject.SetActive(true);
        projectItem.SetImage(itemId + ".png");
        // quantityId is the slot's ordinal for that item, so the slot counts as held only if the
        // save holds more than that many units.
        projectItem.Has = HasItemInSave(itemId, quantityId);
        if (!projectItem.Has) {
            absentItems.Add(projectItem);
        }
    }

    /// <summary>
    /// Example: a thing needing three units with two saved gives slots 0 and 1 held (0&lt;2,
    /// 1&lt;2) and slot 2 absent (2&lt;2 is false).
    /// </summary>
    private bool HasItemInSave(string itemId, int quantityId) {
        return SaveController.Instance.GetGameDataFromSave.GetThings().FindIndex(
                   thing => thing.itemId == itemId && quantityId < thing.quantity) > -1;
    }

    public int EnergyMax => SaveController.Instance.GetGameDataFromSave.GetProjectEnergy();

    private void SetupProgress()
    {
        result.SetImage(SaveController.Instance.CurrentProject.CurrentStep.result + ".png");
        absentItems = new List<ProjectItem>();

        int firstProjectIndex = 0;
        int secondProjectIndex = 0;

        // The slider range is reset only when the project needs energy; otherwise it keeps its
        // previous values.
        if (SaveController.Instance.GetGameDataFromSave.GetProjectEnergy() > 0)
        {
            energySlider.maxValue = EnergyMax;
            energySlider.value = SaveController.Instance.Energy;
        }

        foreach (var thing in SaveController.Instance.GetGameDataFromSave.GetStepThings()) {
            // thing.version is the number of units needed, and each unit takes the next free slot
            // in its row.
            for (int i = 0; i < thing.version; i++) {
                if (ArtefactIds.Contains(thing._id))
                {
                    SetupProjectItem(secondItems[secondProjectIndex++], thing._id, i);
                }
                else
                {
                    SetupProjectItem(firstItems[firstProjectIndex++], thing._id, i);
                }
            }
        }

        // Next is enabled only with all items present and current energy at least the project
        // energy; ChangeEnergy later uses a full slider as the test instead.
        HasAllItems = absentItems.Count == 0;
        SetupNextButton(HasAllItems && !(SaveController.Instance.GetGameDataFromSave.GetProjectEnergy() > SaveController.Instance.Energy));
        
        // Slots past the last one filled are hidden and reset, so slots filled by an earlier
        // layout do not linger.
        DisableNotCollected(firstItems, firstProjectIndex);
        DisableNotCollected(secondItems, secondProjectIndex);
    }

    private void DisableNotCollected(ProjectItem[] items, int lastCollectedIndex)
    {
        for (int i = lastCollectedIndex; i < items.Length; i++)
        {
            items[i].gameObject.SetActive(false);
            items[i].Has = false;
            items[i].Off();
        }
    }

    private void SetupNextButton(bool state)
    {
        enabledNext.gameObject.SetActive(state);
        disabledNext.gameObject.SetActive(!state);
    }

    public bool _isActive = false;

    /// <summary>
    /// Opening hides any shown fact window first, and the task editor canvas layer is switched
    /// opposite to the window state.
    /// </summary>
    public void Show(bool state) {
        if (FactGUI.Instance.FactShowed)
        {
            if (VersionController.Instance.Build != Build.Obolochka)
            {
                FactGUINaurasha.Instance.ChangeCallback();
            }
            FactGUI.Instance.Hide();   
        }
        SchoolMainControl.ChangeTaskEditorCanvasLayer(!state);
        window.SetActive(state);
        _isActive = state;

        if (state) {
            AudioManager.instance.Play("Enter assembler");
            AudioManager.instance.Play("Assembler Background");

            if (MissionControl.missionControl != null)
            {
                SubtitlesBox.ChangeStateSubs(false);
                MissionControl.missionControl.PauseGame();        
                StopAllCoroutines();
            }
            SetPage();
            SpeechCashe.speechCashe.Put(projectSpeeches);
        }
        else {
            AudioManager.instance.Stop("Assembler Background");

            if (MissionControl.missionControl != null)
            {
                MissionControl.missionControl.UnPauseGame();
            }

            // Only a speech from this page's list is stopped, leaving any other speech playing.
            if (projectSpeeches.Contains(SpeechCashe.speechCashe.ID))
            {
                SpeechCashe.speechCashe.Stop();
            }

            SpeechCashe.speechCashe.Remove(projectSpeeches);
            
            if (!SaveController.Instance.GetGameDataFromSave.HasActiveProject)
            {
                completedImage.SetProject("");
            }
            Statistics.statistics.AddEvent(UserEventType.EventType.Seen, "ProjectMenu");
        }
    }

    public void Test() {
        // Does nothing when enough cards are held or the test view is already active; otherwise it
        // runs a test by stage and disables the hint if one is assigned.
        if (Quest.enoughCardsQuantity || TestController.Instance.TestGuiView.isActiveAndEnabled)
        {
            return;
        }
        
        TestController.Instance.TestByAvailableTestsByStage(null);

        if (hint)
        {
            hint.DisableHint();
        }
    }

    public void ControlEnergyButton(bool state)
    {
        energyButton.interactable = state;
    }

    public void StepForward() {
        // On the last step, non-Naurasha builds play the completion speech only if no speech is
        // playing and no running quest has type Say; the sound plays on every build.
        if (SaveController.Instance.GetGameDataFromSave.IsProjectLastStep)
        {
            if (VersionController.Instance.Build != Build.Naurasha)
            {
	            if (string.IsNullOrEmpty(SpeechCashe.speechCashe.ID) && System.Linq.Enumerable.All(QuestController.Instance.RunningQuests, quest => quest.Quest.Data.type != "Say"))
	            {		     
					SpeechCashe.speechCashe.Play("maincontrol_speech_75");
	            }
            }
            
            AudioManager.instance.Play("Balloon created");
        }

        if (SaveController.Instance.CheckProjectForward()) {
            SetPage();
        }
        
    }

    public void ShowAbsent() {
        
        // On non-Naurasha builds speech 106 plays when all items are present but energy is short;
        // otherwise speech 73 plays. In both cases a speech plays only if none is already playing.
        if (VersionController.Instance.Build != Build.Naurasha && energySlider.value < energySlider.maxValue && HasAllItems && string.IsNullOrEmpty(SpeechCashe.speechCashe.ID))
        {
        	SpeechCashe.speechCashe.Play("maincontrol_speech_106");
        }
        else if(string.IsNullOrEmpty(SpeechCashe.speechCashe.ID))
        {
            SpeechCashe.speechCashe.Play("maincontrol_speech_73");
        }
        
        int i = 0;
        foreach (ProjectItem item in absentItems) {
            item.ShowAbsence();
            ++i;
        }
    }

    public void RunArcade() {
        finishButton.interactable = false;

        AudioManager.instance.Stop("Assembler Background");

        SceneSensorConnector.instance.ChangeScene();
        
        QuestController.Instance.FailRunningQuest();
        
        if (MissionControl.missionControl != null)
            MissionControl.missionControl.DeleteSubscribeSensors();
        SaveController.Instance.GetGameDataFromSave.SetupThings();
        GameDataController.gameDataComtroller.GetController(MissionBox.GetLocation(TaskManager.taskManager.mission)).DestroyTasks();

        SceneLoadController.Instance.SetStyle(Style.baloon, null);
        SceneLoadController.Instance.LoadScene(
            nextScene,
            (out string msg) =>
            {
                // Random.Range with ints excludes the upper bound, so the index covers every
                // loading label from 0 to Length-1.
                msg = LanguageControl.languagecontrol.GetbyIndex(ProjectProgressButton.arcadeLoading[Random.Range(0, ProjectProgressButton.arcadeLoading.Length)]);
                return true;
            },
            null
        );

        SensorEmulatorController.Instance.Hide();
        PauseController.instance.UnPause();
    }

    private bool HasAllItems;
    /// <summary>
    /// True when the slider sits at its maximum; Unity's Slider clamps its value to its range, so
    /// any energy at or above the maximum reads as full.
    /// </summary>
    bool FullEnergy => energySlider.value == energySlider.maxValue;

    private void ChangeEnergy(int energy, int amount) {
        // Unity object truth test: returns early if the slider is missing or destroyed.
        if (!energySlider) {
            return;
        }
        energySlider.value = energy;

        var hasItemsAndEnergy = HasAllItems && FullEnergy;
        SetupNextButton(hasItemsAndEnergy);
        
        // Energy above the slider maximum is consumed back; for example, a maximum of 10 and
        // energy of 13 consume 3.
        if (energy > energySlider.maxValue)
        {
            SaveController.Instance.ConsumeEnergy(energy - (int)energySlider.maxValue);
        }

        if (TestController.Instance.TestGuiView.isActiveAndEnabled)
        {
            if (HasAllItems && FullEnergy)
            {
                TestView.Instance.ShowTestView(false);
            }
        }
    }

    protected void Link() {
        SaveController.Instance.onEnergyChanged += ChangeEnergy;
    }

    void OnDisable() {
        if (SaveController.Instance.onEnergyChanged != null) {
            SaveController.Instance.onEnergyChanged -= ChangeEnergy;
        }
    }
}
