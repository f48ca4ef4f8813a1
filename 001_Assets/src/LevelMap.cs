/*
 * Runs a level-selection map screen. It loads the maps allowed for the current quest stage and
 * tracks which map and level the save points at. It fills each map's level buttons as completed,
 * last reached or not yet reached. Start runs Init, which filters and orders the maps, works out
 * lastLevelIndex from the saved level, and builds the buttons. PlayLevel and StartLevel load the
 * level scene; afterwards CompleteCurrentLevel moves on through NextLevel, which may advance the
 * saved progress, switch to the next map, or mark the map finished and show the finish controls.
 * currentMap, mapIndex, lastLevelIndex, isActualMap and the levels list must always describe the
 * same displayed map.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using UniRx.Async;
using System.Collections;

public class LevelMap: MonoBehaviour, ILevelSource
{
    /// <summary>
    /// Set by the first Awake; later copies destroy their own GameObject. OnSceneLoaded clears it
    /// when the Angar or Main scene loads.
    /// </summary>
    public static LevelMap Instance;

    public virtual string Scene { get { return "Map"; }}

    private LevelData currentLevel;

    /// <summary>
    /// GetContainers picks one of these three sets by build. Within a set, a map's position in the
    /// maps keys picks its container.
    /// </summary>
    [SerializeField] private ButtonsContainers containersVNR;
    [SerializeField] private ButtonsContainers containersNaurasha;
    [SerializeField] private ButtonsContainers containersMagnet;
    /// <summary>
    /// Button components of the displayed map, rebuilt by FillUIButtons. Index i belongs to the
    /// level at index i of currentMap.levels, so the code indexes this list with map positions.
    /// </summary>
    [SerializeField] private List<LevelSelectGUI> levels;
    [SerializeField] private Image background;

    [SerializeField] private Button playButton;
    [SerializeField] private Button homeButton;
    [SerializeField] private Button returnButton;
    [SerializeField] private GameObject canvas;
    [SerializeField] private GameObject settingsUpdateNotification;

    [Header("Next Map Controls")]

    [SerializeField] private GameObject BlockedShadow;
    [SerializeField] private GameObject SuccessButton;
    [SerializeField] private GameObject SuccessNoEnergyButton;
    [SerializeField] private GameObject VictoryText;
    [SerializeField] private Text NextMapButtonText;

    [SerializeField] private GameObject NextMapSwitch;
    [SerializeField] private GameObject PreviousMapSwitch;

    [Header("Energy")]
    [SerializeField] private Slider energySlider;
    [SerializeField] private GameObject energyButton;
    [SerializeField] private GameObject nextButton;
    [SerializeField] private GameObject disabledButton;

    /// <summary>
    /// Stored as the saved current level once the saved map's last level is passed. Init, PressBack
    /// and SwitchNextMap read it as "lastLevelIndex is the map's last index".
    /// </summary>
    public const string FINAL_LEVEL = "Finished";

    /// <summary>
    /// Keys looked up through LanguageControl GetbyIndex for the finish button label.
    /// </summary>
    private const string VICTORY_TEXT = "interface_label_322";
    private const string CONTINUE_TEXT = "interface_label_321";

    /// <summary>
    /// Map name to map data, filtered and ordered by FilterMaps. The code uses the key order as map
    /// order, and mapIndex is a position in it.
    /// </summary>
    private Dictionary<string, LevelMapData> maps;

    private LevelMapData currentMap;
    private Dictionary<string, LevelData> allLevels;
    /// <summary>
    /// Position, in the saved map, of the saved current level. Buttons up to and including it count
    /// as completed.
    /// </summary>
    private int lastLevelIndex;

    private UniTask cooldown;
    /// <summary>
    /// True while the displayed map is the saved map. Only then do lastLevelIndex and the
    /// completed, last and incomplete states apply; other maps show every level as completed.
    /// </summary>
    private bool isActualMap;
    private int mapIndex;
    /// <summary>
    /// The level that was current before CompleteCurrentLevel moved on. StartLevel and
    /// ResetPreviousLevel clear it, and IsCurrentLevelLast branches on it.
    /// </summary>
    public LevelData previousLevel;
    /// <summary>
    /// The last level launched or reached. PressBack reopens its map and plays it; an empty _id
    /// makes back leave the map instead.
    /// </summary>
    public LevelData backToLastPlace;

    /// <summary>
    /// LevelData of the displayed map in map order. Ids missing from allLevels are skipped, which
    /// can shift the positions against the buttons.
    /// </summary>
    private readonly List<LevelData> currentLevels = new List<LevelData>();

    private LevelSelectGUI selectedLevel;
    /// <summary>
    /// A non-null value is highlighted and stored. Null unhighlights the stored button and clears
    /// it.
    /// </summary>
    private LevelSelectGUI SelectedLevel
    {
        get
        {
            return selectedLevel;
        }
        set
        {
            if (value != null)
            {
                value.SelectLevel(true);
                selectedLevel = value;
            }
            else
            {
                selectedLevel.SelectLevel(false);
                selectedLevel = value;
            }
        }
    }

    /// <summary>
    /// Reads false when no window has been registered. The setter needs SetActiveInfoWindow to have
    /// run first.
    /// </summary>
    public bool ActiveInfoWindowState
    {
        get
        {
            return activeInfoWindow != null && activeInfoWindow.isActiveAndEnabled;
        }

        set
        {
            activeInfoWindow.SetActive(value);
        }
    }

    private Window activeInfoWindow;

    public LevelData CurrentLevel
    {
        get
        {
            return currentLevel;
        }
        private set
        {
            currentLevel = value;
        }
    }

    /// <summary>
    /// After a level was completed (previousLevel set), this is true only when
    /// CheckLastLevelByReRunMap holds and previousLevel is either not in the map or is its last
    /// entry. Otherwise it compares the saved level with the map's last id. Example: map [a,b,c],
    /// previousLevel c, and a current level with no progress type that is not the saved level gives
    /// true.
    /// </summary>
    public bool IsCurrentLevelLast
    {
        get
        {
            if (previousLevel != null)
            {
                return CheckLastLevelByReRunMap && (currentMap.levels.All(id => id != previousLevel._id) || currentMap.levels.FindIndex(lvl => lvl == previousLevel._id) == currentMap.levels.Count - 1);
            }

            return SaveController.Instance.GetGameDataFromSave.currentLevel == currentMap.levels[currentMap.levels.Count - 1];
        }
    }

    private bool CheckLastLevelByReRunMap
    {
        get
        {
            // No current level counts as the last one.
            if (CurrentLevel == null)
            {
                return true;
            }
            // True only for a current level with no recorded progress type that is also not the
            // saved frontier.
            return string.IsNullOrEmpty(SaveController.Instance.LevelProgress(CurrentLevel._id).type) && SaveController.Instance.GetGameDataFromSave.currentLevel != CurrentLevel._id;
        }
    }

    /// <summary>
    /// This getter has side effects: it can change the save, lastLevelIndex, the buttons and the
    /// displayed map. It moves the frontier only when the current level is the frontier on the
    /// saved map; otherwise it just steps through the map.
    /// </summary>
    public LevelData NextLevel
    {
        get
        {
            // -1 when the current level is not on the displayed map.
            var index = currentMap.levels.FindIndex(level => level == currentLevel._id);

            if (lastLevelIndex == index && isActualMap)
            {
                // When the level was found, one of these two tests passes, so lastLevelIndex goes
                // up by one. The bound check below handles running past the map's end.
                if (maps.Keys.Count - 1 > mapIndex)
                {
                    lastLevelIndex++;
                }
                else if (currentMap.levels.Count - 1 >= index)
                {
                    lastLevelIndex++;
                }
                // Example: map [a,b,c], lastLevelIndex 2 and current c. The index becomes 3, steps
                // back to 2, the save is marked FINAL_LEVEL, the finish controls show, and null is
                // returned.
                if (lastLevelIndex > currentMap.levels.Count - 1)
                {
                    lastLevelIndex--;
                    SaveController.Instance.GetGameDataFromSave.currentLevel = FINAL_LEVEL;
                    FinishMap();
                    return null;
                }
                // Example: lastLevelIndex 1 and current b: the index becomes 2, the save stores c,
                // and c is returned.
                SaveController.Instance.GetGameDataFromSave.currentLevel = currentMap.levels[lastLevelIndex];
                backToLastPlace = currentLevels.Find(level => level._id == SaveController.Instance.GetGameDataFromSave.currentLevel);

                // Refills the buttons so the new frontier shows as last and the one before as
                // completed.
                FillLevels();
                return allLevels[currentMap.levels[lastLevelIndex]];
            }
            else
            {
                // Off the frontier, or on another map, with the current level at the map's end.
                if (index >= currentMap.levels.Count - 1)
                {
                    if (CheckLastLevelByReRunMap)
                    {
                        // With no map keyed by the string of mapIndex + 1, the same level is
                        // returned again. Otherwise the view moves to the next map and returns its
                        // first level.
                        if (!maps.ContainsKey((mapIndex + 1).ToString()))
                        {
                            return allLevels[currentMap.levels[index]];
                        }
                    }
                    
                    SwitchNextMap();
                    return allLevels[currentMap.levels[0]];
                }
                else
                {
                    return allLevels[currentMap.levels[index + 1]];
                }
            }
        }
    }

    /// <summary>
    /// The saved map name, read from and written to the save data directly.
    /// </summary>
    private string CurrentSavedMap
    {
        get
        {
            return SaveController.Instance.GetGameDataFromSave.currentMap;
        }
        set
        {
            SaveController.Instance.GetGameDataFromSave.currentMap = value;
        }
    }

    protected virtual void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Init must run before Link because the subscribed handlers, such as ChangeEnergy, read maps
    /// and currentMap. UpdateNotification sets the badge once; later settings updates reach it
    /// through the subscription.
    /// </summary>
    protected virtual void Start()
    {
        Init();

        UpdateNotification();
        Link();
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SaveController.Instance.onEnergyChanged -= ChangeEnergy;
        SettingsController.Instance.onSettingsRecieved -= UpdateNotification;
    }

    protected void Link()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        SaveController.Instance.onEnergyChanged += ChangeEnergy;
        SettingsController.Instance.onSettingsRecieved += UpdateNotification;
    }

    /// <summary>
    /// Showing also refreshes the energy display for the saved map.
    /// </summary>
    public void Show(bool state)
    {
        canvas.SetActive(state);
        background.enabled = state;
        if (state)
        {
            SetMapNavigateButtons();
        }
    }

    private void FinishMap()
    {
        ShowFinishButton();
    }


    public void ShowFinishButton()
    {
        // Energy is only checked here and is deducted when moving on to the next map. A map whose
        // energy cost can be paid shows the success button; otherwise only the test route is
        // offered. The label is the victory text only when there is no next map.
        if (SaveController.Instance.Energy >= maps[CurrentSavedMap].energy)
        {
            BlockedShadow.SetActive(true);
            SuccessButton.SetActive(true);
            SuccessNoEnergyButton.SetActive(false);
            VictoryText.SetActive(true);
            NextMapButtonText.text = LanguageControl.languagecontrol.GetbyIndex(string.IsNullOrEmpty(maps[CurrentSavedMap].next)? VICTORY_TEXT: CONTINUE_TEXT);
            NextMapButtonText.gameObject.SetActive(true);
           
        }
        else
        {
            // This branch does not touch BlockedShadow and always shows the continue label.
            SuccessNoEnergyButton.SetActive(true);
            SuccessButton.SetActive(false);
            VictoryText.SetActive(true);
            NextMapButtonText.text = LanguageControl.languagecontrol.GetbyIndex(CONTINUE_TEXT);
            NextMapButtonText.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Nothing is paid or moved when the saved map has no next map; the finish controls are hidden
    /// either way. Energy is charged at the finished map's cost, read before the saved map changes.
    /// OpenNextMap looks up the map by the saved map name, so it runs after SetCurrentMap.
    /// </summary>
    public void SuccessButtonPress()
    {
        if (!string.IsNullOrEmpty(maps[CurrentSavedMap].next))
        {
            SaveController.Instance.ConsumeEnergy(maps[CurrentSavedMap].energy);
            SaveController.Instance.SetCurrentMap(maps[CurrentSavedMap].next);
            OpenNextMap();
            SaveController.Instance.SaveObject();
        }
        BlockedShadow.SetActive(false);
        SuccessButton.SetActive(false);
        VictoryText.SetActive(false);
        NextMapButtonText.gameObject.SetActive(false);
    }

    public void SuccessNoEnergyButtonPress()
    {
        Test();
        SuccessNoEnergyButton.SetActive(false);
        VictoryText.SetActive(false);
        NextMapButtonText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Filters the maps again against the current stage. It restarts the saved map at its first
    /// level, drops the old buttons' data and builds the buttons from the new map's container.
    /// </summary>
    public void OpenNextMap()
    {
        // Hides the old map's buttons while the list still holds them.
        ResetSelection();
        maps = FilterMaps(LevelMapRepositoryContainer.Instance.CurrentController(QuestController.Instance.currentGameStagesId).LevelsData);
        lastLevelIndex = 0;
        currentMap = maps[CurrentSavedMap];
        SaveController.Instance.GetGameDataFromSave.currentLevel = currentMap.levels[lastLevelIndex];
        mapIndex = maps.Keys.ToList().FindIndex(map => map == CurrentSavedMap);
        foreach (var level in levels)
        {
            level.FreeData();
        }
        ResetSelection();
        GetLevelsForSelectedMap();
        FillUIButtons(SaveController.Instance.GetGameDataFromSave.currentMap);
        // FillLevels needs both currentLevels and the rebuilt button list, so it runs after both.
        FillLevels();
        SelectedLevel = levels[0];
        PreviousMapSwitch.SetActive(true);
    }
    /// <summary>
    /// NextLevel may change the map and lastLevelIndex, so the button to select is chosen after it
    /// returns. On the saved map the frontier button is picked, capped at the last valid index;
    /// elsewhere the button at the current level's map position is picked.
    /// </summary>
    public void CompleteCurrentLevel()
    {

        SelectedLevel.SelectLevel(false);
        previousLevel = CurrentLevel;
        CurrentLevel = NextLevel;
        SelectedLevel = isActualMap? levels[lastLevelIndex <= currentMap.levels.Count - 1 ? lastLevelIndex : lastLevelIndex - 1] : levels[currentMap.levels.FindIndex(level => level == currentLevel._id)];
    }

    public void UpdateUserProgress()
    {
        foreach(var levelSelectGUI in levels)
        {
            levelSelectGUI.UpdateUserProgress();
        }
    }

    private void UpdateNotification()
    {
        settingsUpdateNotification.SetActive(SettingsController.Instance.HasNewSettings);
    }

    /// <summary>
    /// Unhighlights and hides every button in the current list, not only the selected one.
    /// </summary>
    private void ResetSelection()
    {
        foreach (var level in levels)
        {
            level.SelectLevel(false);
            level.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clicking the selected level again launches it, but only while the home button is
    /// interactable. StartLevel turns that off, so repeated clicks during a scene load do not
    /// launch again. A level that is not available leaves the frontier button selected.
    /// </summary>
    public void SelectLevel(GameObject chosenObj)
    {
        var target = chosenObj.GetComponent<LevelSelectGUI>();
        if (SelectedLevel != null)
        {
            if (SelectedLevel.Data._id == target.Data._id && homeButton.interactable)
            {
                PlayLevel();
            }

            SelectedLevel.SelectLevel(false);
        }
        SelectedLevel = target.isLevelAvaliable ? target : levels[lastLevelIndex];
    }

    public void UnSelectLevel()
    {
        SelectedLevel = null;
    }

    public void SetActiveInfoWindow(Window infoWindow)
    {
        activeInfoWindow = infoWindow;
    }

    public bool CheckLevelSelection(LevelSelectGUI level)
    {
        return SelectedLevel == level;
    }

    /// <summary>
    /// Закрытие всей игры!
    /// </summary>
    public void ExitGame()
    {
        // Saves game and settings and stops statistics first, then quits after 2.5 seconds.
        // WaitForSecondsRealtime keeps that delay even when time scale is zero.
        SaveController.Instance.SaveObject();
        SettingsController.Instance.SaveObject();
        Statistics.statistics.Stop();
        StartCoroutine("Exit", 2.5f);
    }
    IEnumerator Exit(float time) {
        yield return new WaitForSecondsRealtime(time);
        Application.Quit();
    }

    /*hot fix чтобы не исправлять другие ифы в соседних узлах*/
    public void CurrentLevelAfterRestart()
    {
        if (previousLevel != null && !string.IsNullOrEmpty(previousLevel._id))
        {
            CurrentLevel = previousLevel;
        }
    }

    public void ResetPreviousLevel()
    {
        previousLevel = null;
    }

    /// <summary>
    /// Controls stay disabled until OnLevelSceneLoaded runs. Clearing previousLevel makes
    /// IsCurrentLevelLast use the saved-level comparison again.
    /// </summary>
    public virtual void StartLevel (LevelData levelData)
    {
        SetControlsInteractable(false);
        previousLevel = null;
        CurrentLevel = levelData;
        SceneLoadController.Instance.LoadScene("Baloon", 
        (out string msg) =>
        {
            msg = LanguageControl.languagecontrol.GetbyIndex("quest_label_28");
            return true;
        });
        // The handler is replaced on every start, so only one stays subscribed.
        SceneLoadController.Instance.onSceneLoaded -= OnLevelSceneLoaded;
        SceneLoadController.Instance.onSceneLoaded += OnLevelSceneLoaded;
    }

    private void OnLevelSceneLoaded()
    {
        SetControlsInteractable(true);
    }

    private void OnDestroy()
    {
        if (SceneLoadController.Instance != null)
        {
            SceneLoadController.Instance.onSceneLoaded -= OnLevelSceneLoaded;
        }
    }

    /// <summary>
    /// Refreshes the energy display too, which needs currentMap to be set already.
    /// </summary>
    private void GetLevelsForSelectedMap()
    {
        currentLevels.Clear();

        foreach (var level in currentMap.levels.Where(item => allLevels.ContainsKey(item)))
            currentLevels.Add(allLevels[level]);
        
        SetMapNavigateButtons();
    }

    /// <summary>
    /// Example: a map that is third in the maps keys uses ChooseContainer(2). A name missing from
    /// maps passes -1.
    /// </summary>
    private void FillUIButtons(string nameOfMap)
    {
        levels.Clear();

        for (int level = 0; level < GetMapButtunsContainer(nameOfMap).buttons.Length; level++)
        {
            levels.Add(GetMapButtunsContainer(nameOfMap).buttons[level].GetComponent<LevelSelectGUI>());
        }
    }

    private ButtonsContainer GetMapButtunsContainer(string nameOfMap)
    {
        return GetContainers().ChooseContainer(maps.Keys.ToList().IndexOf(nameOfMap));
    }
    /// <summary>
    /// Returns null for any other build.
    /// </summary>
    private ButtonsContainers GetContainers()
    {
        switch (VersionController.Instance.Build)
        {
            case Build.Obolochka:
                return containersVNR;
            case Build.Naurasha:
                return containersNaurasha;
            case Build.Magnet:
                return containersMagnet;
            default:
                return null;
        }
    }

    /// <summary>
    /// Example with five levels and lastLevelIndex 2: buttons 0 and 1 are completed, button 2 is
    /// completed and then marked last, and buttons 3 and 4 are incomplete. The button list must
    /// hold at least as many entries as currentLevels.
    /// </summary>
    private void FillLevels()
    {
        int level;

        for (level = 0; level < currentLevels.Count; level++)
        {
            levels[level].SetData(currentLevels[level]);

            if (isActualMap)
            {
                if (level <= lastLevelIndex)
                {
                    levels[level].CompletedLevel();
                }
                if (level == lastLevelIndex)
                {
                    levels[level].LastLevel();
                }
                if (level > lastLevelIndex)
                {
                    levels[level].IncompletedLevel();
                }
            }
            else
            {
                levels[level].CompletedLevel();
            }
        }

        // Hides the buttons left over beyond this map's level count.
        for (; level < levels.Count(); level++)
        {
            levels[level].SetActive(false);
        }
    }

    /// <summary>
    /// The Naurasha build always goes to Main and ignores destination; other builds load
    /// destination. Both log leaving the map in statistics.
    /// </summary>
    public void ExitMap(string destination)
    {
        AudioManager.instance.Play("Click");
        SetControlsInteractable(false); 
        QuestController.ShutEveryone();
        if (VersionController.Instance.Build == Build.Naurasha)
        {
            Statistics.statistics.AddEvent(UserEventType.EventType.Out, "Map");
            Statistics.statistics.AddEvent(UserEventType.EventType.In, "Main");
            QuestController.Instance.LeaveScene();
            SceneLoadController.Instance.LoadScene("Main", 
        (out string msg) =>
        {
            msg = LanguageControl.languagecontrol.GetbyIndex("interface_label_175");
            return true;
        });
            SchoolMainControl.ChangeTaskEditorCanvasLayer(true);
            SceneLoadController.Instance.SetStyle(Style.classic, SettingsController.GameSettings._language.ToString());
        }
        else
        {
            Statistics.statistics.AddEvent(UserEventType.EventType.Out, "Map");
            Statistics.statistics.AddEvent(UserEventType.EventType.In, destination);
            SceneLoadController.Instance.LoadScene(destination, 
        (out string msg) =>
        {
            msg = LanguageControl.languagecontrol.GetbyIndex("interface_label_168");
            return true;
        });
        }
    }

    /// <summary>
    /// Angar and Main end the map screen entirely. Any other scene only shows the map when the
    /// active scene is Map.
    /// </summary>
    protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Angar" || scene.name == "Main")
        {
            Destroy(Instance.gameObject);
            Instance = null;
        }
        else
            Show(SceneManager.GetActiveScene().name == "Map");
    }

    /// <summary>
    /// With a recorded place, this reopens the first map that contains that level. It rebuilds that
    /// map as actual or not and launches the level right away; without a recorded place, the build
    /// decides where back leads.
    /// </summary>
    public void PressBack()
    {
        AudioManager.instance.Play("Click");
        if (!string.IsNullOrEmpty(backToLastPlace._id))
        {
            var map = maps.First(map => map.Value.levels.Contains(backToLastPlace._id)).Key;
            mapIndex = maps.Keys.ToList().IndexOf(map);
            ResetSelection();
            currentMap = maps[map];
            FillUIButtons(map);
            if (map == CurrentSavedMap)
            {
                isActualMap = true;
                NextMapSwitch.SetActive(false);
                if (mapIndex != 0)
                {
                    PreviousMapSwitch.SetActive(true);
                }
                // FINAL_LEVEL maps to the last index; any other value maps to that level's
                // position.
                lastLevelIndex = SaveController.Instance.GetGameDataFromSave.currentLevel == FINAL_LEVEL
                    ? currentMap.levels.Count - 1
                    : currentMap.levels.FindIndex(level => level == SaveController.Instance.GetGameDataFromSave.currentLevel);
            }
            else
            {
                isActualMap = false;
                PreviousMapSwitch.SetActive(mapIndex != 0);
                NextMapSwitch.SetActive(true);
            }
            // Buttons follow map level order, so the level's map index picks its button.
            SelectedLevel = levels[currentMap.levels.IndexOf(backToLastPlace._id)];
            GetLevelsForSelectedMap();
            FillLevels();
            PlayLevel();
        }
        else
        {
            switch (VersionController.Instance.Build)
            {
                case Build.Obolochka:
                    ExitMap("Angar");
                    break;
                case Build.Naurasha:
                    ExitMap("Main");
                    break;
                case Build.Magnet:
                    Show(false);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// The click sound plays even when nothing is selected. Saving before StartLevel keeps progress
    /// from the map screen before the scene changes.
    /// </summary>
    public virtual void PlayLevel()
    {
        AudioManager.instance.Play("Click");
        if (SelectedLevel == null)
            return;

        QuestController.ShutEveryone();
        QuestController.Instance.ClearQuests();
        SubtitlesBox.ChangeStateSubs(false);

        if (activeInfoWindow != null)
        {
            activeInfoWindow.SetActive(false);
        }
        SaveController.Instance.Save();
        backToLastPlace = SelectedLevel.Data;
        StartLevel(SelectedLevel.Data);
    }

    /// <summary>
    /// Other builds keep maps whose fromStage is at most the current stage, plus the saved map
    /// whatever its stage. Naurasha keeps every map. Both sort by fromStage, and OrderBy keeps
    /// equal stages in source order. Example at stage 2: maps with fromStage 0, 1 and 2 stay, and
    /// one with 3 is dropped unless it is saved.
    /// </summary>
    private Dictionary<string, LevelMapData> FilterMaps(Dictionary<string, LevelMapData> levelsmap)
    {
        if (VersionController.Instance.Build != Build.Naurasha)
        {
            return levelsmap
                .Where(map => map.Value.fromStage <= QuestController.Instance.Stage
                         || map.Key == CurrentSavedMap)
                .OrderBy(map => map.Value.fromStage)
                .ToDictionary(map => map.Key, map => map.Value);
        }
        return levelsmap
        .OrderBy(map => map.Value.fromStage)
        .ToDictionary(map => map.Key, map => map.Value);
    }

    protected void Init()
    {
        maps = LevelMapRepositoryContainer.Instance.CurrentController(QuestController.Instance.currentGameStagesId).LevelsData;
        allLevels = LevelRepository.LevelsData;
        maps = FilterMaps(maps);
        // An empty saved map falls back to the first map after sorting.
        if (string.IsNullOrEmpty(CurrentSavedMap))
        {
            CurrentSavedMap = maps.First().Key;
        }
        currentMap = maps[CurrentSavedMap];

        // A fresh save starts at the map's first level, and lastLevelIndex keeps its default of 0.
        if (string.IsNullOrEmpty(SaveController.Instance.GetGameDataFromSave.currentLevel))
        {
            SaveController.Instance.GetGameDataFromSave.currentLevel = currentMap.levels[0];
        }
        else if (SaveController.Instance.GetGameDataFromSave.currentLevel != FINAL_LEVEL)
        {
            lastLevelIndex = currentMap.levels.FindIndex(level => level == SaveController.Instance.GetGameDataFromSave.currentLevel);
        }
        else
        {
            lastLevelIndex = currentMap.levels.Count - 1;
        }

        isActualMap = true;
        InitMap();
        // Resources.Load takes a path without a file extension; the last four characters of the
        // picture name are dropped, which needs a picture name at least four characters long.
        background.sprite = Resources.Load<Sprite>("image/maps/" + currentMap.picture.Remove(currentMap.picture.Length - 4));

    }

    /// <summary>
    /// Order matters: the level data and the buttons are both built before FillLevels pairs them.
    /// The first button and the last button with WindowShowed grow by 1.5; if they are the same
    /// button it grows twice. A finished map shows the finish controls instead of a selection.
    /// </summary>
    private void InitMap()
    {
        GetLevelsForSelectedMap();
        FillUIButtons(SaveController.Instance.GetGameDataFromSave.currentMap);
        FillLevels();
        levels.First().MultiplySize(1.5f);
        levels.Last(level => level.WindowShowed).MultiplySize(1.5f);
        if (SaveController.Instance.GetGameDataFromSave.currentLevel != FINAL_LEVEL) {
            SelectedLevel = levels[lastLevelIndex];
        }
        else {
            ShowFinishButton();
        }
        mapIndex = maps.Keys.ToList().FindIndex(map => map == CurrentSavedMap);
        if (mapIndex != 0)
        {
            PreviousMapSwitch.SetActive(true);
        }
    }

    /// <summary>
    /// The energy cost of the saved map, whichever map is displayed.
    /// </summary>
    public int EnergyMax
    {
        get
        {
            return maps[CurrentSavedMap].energy;
        }
    }

    /// <summary>
    /// Slider and button appear only for a positive cost, with the cost as the maximum. They are
    /// hidden again when the saved map has no next map. ChangeEnergy with amount 0 just syncs the
    /// slider value.
    /// </summary>
    protected void SetMapNavigateButtons()
    {

        int max = EnergyMax;
        if (max > 0)
        {
            energySlider.gameObject.SetActive(true);
            energyButton.SetActive(true);
            energySlider.maxValue = max;
            energySlider.value = SaveController.Instance.Energy;
        }
        else
        {
            energySlider.gameObject.SetActive(false);
            energyButton.SetActive(false);
            energySlider.maxValue = 0;
        }
        ChangeEnergy(SaveController.Instance.Energy, 0);
        if (string.IsNullOrEmpty(maps[CurrentSavedMap].next)) {
            energyButton.SetActive(false);
            energySlider.gameObject.SetActive(false);
        }

    }
    public void SetPlayButtonInteractable(bool state)
    {

        playButton.interactable = state;
    }

    public void SetControlsInteractable(bool state)
    {
        playButton.interactable = state;
        homeButton.interactable = state;
        returnButton.interactable = state;
    }

    /// <summary>
    /// amount is not used. Energy above the slider maximum is consumed back down: energy 7 with
    /// maximum 5 consumes 2. The test view is hidden once the map is finished, its last level is
    /// current and energy reaches the cost.
    /// </summary>
    private void ChangeEnergy(int energy, int amount) {
        energySlider.value = energy;
        if (energy > energySlider.maxValue)
        {
            SaveController.Instance.ConsumeEnergy(energy - (int)energySlider.maxValue);
        }
        if (IsCurrentLevelLast && energy >= energySlider.maxValue
            && SaveController.Instance.GetGameDataFromSave.currentLevel == FINAL_LEVEL
            && TestView.Instance != null)
        {
            TestView.Instance.ShowTestView(false);
        }
    }

    /// <summary>
    /// Does nothing while the success button is shown or the test view is already open.
    /// </summary>
    public void Test()
    {
        if (SuccessButton.activeSelf || TestController.Instance.TestGuiView.isActiveAndEnabled)
        {
            return;
        }
        TestController.Instance.TestByAvailableTestsByStage();
    }

    /// <summary>
    /// Starts the stage's tests without the checks in Test.
    /// </summary>
    public void TestDisabled()
    {
        TestController.Instance.TestByAvailableTestsByStage();
    }

    /// <summary>
    /// Steps to the next map in key order. Only when that map is the saved map does it become
    /// actual: the frontier is restored and selected, play is enabled and the next switch hides.
    /// Otherwise isActualMap, the play button and the next switch keep their earlier state.
    /// </summary>
    public void SwitchNextMap()
    {
        mapIndex++;
        ResetSelection();
        var map = maps.Keys.ToList()[mapIndex];
        currentMap = maps[map];
        PreviousMapSwitch.SetActive(true);
        FillUIButtons(map);
        if (map == CurrentSavedMap)
        {
            isActualMap = true;
            lastLevelIndex = SaveController.Instance.GetGameDataFromSave.currentLevel == FINAL_LEVEL
                ? currentMap.levels.Count - 1
                : currentMap.levels.FindIndex(level => level == SaveController.Instance.GetGameDataFromSave.currentLevel);
            SelectedLevel = levels[lastLevelIndex];
            SetPlayButtonInteractable(true);
            NextMapSwitch.SetActive(false);
        }
        GetLevelsForSelectedMap();
        FillLevels();
    }

    /// <summary>
    /// Any earlier map is shown read-only, with play disabled. The previous switch hides at the
    /// first map, and the next switch always shows.
    /// </summary>
    public void SwitchPreviousMap()
    {
        mapIndex--;
        ResetSelection();
        SetPlayButtonInteractable(false);
        isActualMap = false;
        var map = maps.Keys.ToList()[mapIndex];
        currentMap = maps[map];
        GetLevelsForSelectedMap();
        FillUIButtons(map);
        FillLevels();
        if (mapIndex == 0)
        {
            PreviousMapSwitch.SetActive(false);
        }
        NextMapSwitch.SetActive(true);
    }
}
