/*
 * Runs a level-selection map screen. It loads the maps for the current game stage and keeps a
 * cursor, lastLevelIndex, into the saved map's ordered level ids. It fills a pool of
 * LevelSelectGUI buttons with completed, last or incomplete states. Start runs Init, which
 * resolves the saved map and level and calls InitMap to fill the buttons; Link then subscribes to
 * scene, reward and settings events, and OnDisable removes them. PlayLevel passes the selected
 * level to StartLevel, which loads the Baloon scene. After a win, CompleteCurrentLevel reads
 * NextLevel, which advances the saved progress or finishes the map and shows the energy-gated
 * button that moves the save to the next map.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UniRx.Async;
using System.Linq;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// The map's position is shared with the save controller through its currentMap and
    /// currentLevel strings, so any change to the cursor has to be written back there to survive a
    /// save.
    /// </summary>
    public class LevelMap : MonoBehaviour, ILevelSource
    {
        /// <summary>
        /// Set by the first Awake and cleared in OnSceneLoaded when Angar or Main loads, which lets
        /// a later map object register itself.
        /// </summary>
        public static LevelMap Instance;

        /// <summary>
        /// Written to the save's currentLevel once every level of the saved map is done. Code that
        /// rebuilds lastLevelIndex maps this value to the map's last index instead of searching for
        /// it.
        /// </summary>
        public const string FINAL_LEVEL = "Finished";

        public virtual string Scene {
            get {
                return "Map";
            }
        }

        /// <summary>
        /// The level being played or last started; NextLevel finds its _id in currentMap to decide
        /// what comes after it.
        /// </summary>
        private LevelData currentLevel;
        /// <summary>
        /// Keyed by map name and ordered by fromStage through FilterMaps. mapIndex and the button
        /// container choice are both positions in the order of these keys.
        /// </summary>
        private Dictionary<string, LevelMapData> maps;
        /// <summary>
        /// The map on screen. It can differ from the saved map while the player browses earlier
        /// maps, in which case isActualMap is false.
        /// </summary>
        private LevelMapData currentMap;

        /// <summary>
        /// Index, in the saved map's level list, of the furthest level reached. FillLevels marks
        /// every button up to it as completed.
        /// </summary>
        private int lastLevelIndex;

        [SerializeField]
        private ButtonsContainers containersVNR;

        [SerializeField]
        private ButtonsContainers containersNaurasha;

        [SerializeField]
        private ButtonsContainers containersMagnet;

        /// <summary>
        /// Button pool for the displayed map, rebuilt by FillUIButtons. Button i shows
        /// currentLevels[i].
        /// </summary>
        [SerializeField]
        private List<LevelSelectGUI> levels;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Button playButton;
        [SerializeField]
        private Button homeButton;
        [SerializeField]
        private Button returnButton;

        [SerializeField]
        private GameObject canvas;

        [SerializeField]
        private GameObject settingsUpdateNotification;

        /// <summary>
        /// LevelData for currentMap's ids, in order. Ids for which the repository returns null are
        /// skipped.
        /// </summary>
        private readonly List<LevelData> currentLevels = new List<LevelData>();

        private LevelSelectGUI selectedLevel;
        /// <summary>
        /// A non-null value highlights the new button but leaves the old highlight alone, so
        /// callers unselect first. Null unhighlights the stored button.
        /// </summary>
        private LevelSelectGUI SelectedLevel
        {
            get => selectedLevel;
            set {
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
        
        private Window activeInfoWindow;
        private UniTask cooldown;

        /// <summary>
        /// Keeps the first instance only; any later copy destroys its own GameObject.
        /// </summary>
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
        /// Link runs after Init, so handlers such as ChangeEnergy, which read maps and the saved
        /// map, are only registered once those are loaded.
        /// </summary>
        protected virtual void Start()
        {
            Init();
            UpdateNotification();
            Link();
        }

        /// <summary>
        /// Mirrors Link, removing the same three handlers.
        /// </summary>
        void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Rewards.Instance.OnEndRewardAnim -= ChangeEnergy;
            SettingsController.Instance.OnDefferSettings -= UpdateNotification;
        }

        protected void Link()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            Rewards.Instance.OnEndRewardAnim += ChangeEnergy;
            SettingsController.Instance.OnDefferSettings += UpdateNotification;
        }

        private bool isActualMap;
        private int mapIndex;

        /// <summary>
        /// The energy controls are refreshed only when the map becomes visible.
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

        #region MapNavigateButtons

        [Header("Next Map Controls")]
        [SerializeField]
        GameObject BlockedShadow;
        [SerializeField]
        GameObject SuccessButton;
        [SerializeField]
        GameObject SuccessNoEnergyButton;
        [SerializeField]
        GameObject VictoryText;
        [SerializeField]
        Text NextMapButtonText;
        const string VICTORY_TEXT = "interface_label_322";
        const string CONTINUE_TEXT = "interface_label_321";

        [SerializeField]
        private GameObject NextMapSwitch;
        [SerializeField]
        private GameObject PreviousMapSwitch;

        [Header("Energy")]
        [SerializeField]
        private Slider energySlider;
        [SerializeField]
        private GameObject energyButton;
        [SerializeField]
        private GameObject nextButton;
        [SerializeField]
        private GameObject disabledButton;

        public LevelData previousLevel;
        public LevelData backToLastPlace;

        void FinishMap()
        {
            ShowFinishButton();
        }
        
        /// <summary>
        /// Compares saved energy with the saved map's energy cost. For example, energy 10 against a
        /// cost of 8 shows the success button, labelled with the victory text when the map has no
        /// next map and the continue text otherwise. Energy 5 against the same cost shows the
        /// no-energy button with the continue text instead.
        /// </summary>
        public void ShowFinishButton()
        {
            if (SaveController.Instance.Energy >= maps[CurrentSavedMap].energy)
            {
                BlockedShadow.SetActive(true);
                SuccessButton.SetActive(true);
                SuccessNoEnergyButton.SetActive(false);
                VictoryText.SetActive(true);
                NextMapButtonText.text = LanguageControl.languagecontrol.GetbyIndex(string.IsNullOrEmpty(maps[CurrentSavedMap].next) ? VICTORY_TEXT : CONTINUE_TEXT);
                NextMapButtonText.gameObject.SetActive(true);
            }
            else
            {
                SuccessNoEnergyButton.SetActive(true);
                SuccessButton.SetActive(false);
                VictoryText.SetActive(true);
                NextMapButtonText.text = LanguageControl.languagecontrol.GetbyIndex(CONTINUE_TEXT);
                NextMapButtonText.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// On a map with a next map, this spends the cost, moves the save to the next map, rebuilds
        /// the view and saves. On the last map it only hides the overlay.
        /// </summary>
        public void SuccessButtonPress()
        {
            if (!string.IsNullOrEmpty(maps[CurrentSavedMap].next))
            {
                // The cost has to be read before SetCurrentMap runs, because CurrentSavedMap then
                // points at the next map and the lookup would return that map's cost.
                Rewards.Instance.ConsumeEnergy(maps[CurrentSavedMap].energy);
                SaveController.Instance.SetCurrentMap(maps[CurrentSavedMap].next);
                OpenNextMap();           
                SaveController.Instance.SaveObject();
            }
            BlockedShadow.SetActive(false);
            SuccessButton.SetActive(false);
            VictoryText.SetActive(false);
            NextMapButtonText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Starts a test through Test before hiding the no-energy prompt.
        /// </summary>
        public void SuccessNoEnergyButtonPress()
        {
            Test();
            SuccessNoEnergyButton.SetActive(false);
            VictoryText.SetActive(false);
            NextMapButtonText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the cursor to the first level of the newly saved map and stores that level as the
        /// save's current level. It then rebuilds the button pool and selects the first button.
        /// </summary>
        public void OpenNextMap()
        {
            ResetSelection();

            // Maps are reloaded and refiltered because FilterMaps always keeps the saved map, and
            // the saved map has just changed.
            maps = FilterMaps(LevelMapRepositoryContainer.Instance.CurrentController(QuestController.Instance.CurrentGameStagesId).LevelsData);
            lastLevelIndex = 0;
            currentMap = maps[CurrentSavedMap];

            SaveController.Instance.GetGameDataFromSave.currentLevel = currentMap.levels[lastLevelIndex];
            mapIndex = maps.Keys.ToList().FindIndex(map => map == CurrentSavedMap);

            // Old button data is released before FillUIButtons swaps in another container's
            // buttons.
            foreach (var level in levels) level.FreeData();

            ResetSelection();
            GetLevelsForSelectedMap();
            FillUIButtons(SaveController.Instance.GetGameDataFromSave.currentMap);
            FillLevels();
                        
            SelectedLevel = levels[0];

            PreviousMapSwitch.SetActive(true);
        }

        /// <summary>
        /// Has side effects and is read once per completed level. If the finished level is the
        /// furthest one reached on the saved map, it advances the cursor and the save, refreshes
        /// the buttons and returns the next level. If the cursor is already past the end, it
        /// returns null. A replayed earlier level simply yields the level after it, or the first
        /// level of the next map.
        /// </summary>
        public LevelData NextLevel
        {
            get
            {
                int currentLevelIndex = currentMap.levels.FindIndex(level => level == currentLevel._id);

                if (lastLevelIndex == currentLevelIndex && isActualMap)
                {
                    // On the last map, the increment also requires currentLevelIndex to be at most
                    // the last index.
                    if (maps.Keys.Count - 1 > mapIndex)
                    {
                        lastLevelIndex++;
                    }
                    else
                    {
                        if (currentMap.levels.Count - 1 >= currentLevelIndex)
                            lastLevelIndex++;
                    }

                    // Example: a 3-level map with lastLevelIndex 2 and level 2 completed moves the
                    // cursor to 3, which is past the end. It steps back to 2, the save gets
                    // FINAL_LEVEL and the finish button appears.
                    if (lastLevelIndex > currentMap.levels.Count - 1)
                    {
                        lastLevelIndex--;

                        SaveController.Instance.GetGameDataFromSave.currentLevel = FINAL_LEVEL;
                        FinishMap();

                        return null;
                    }
                    
                    SaveController.Instance.GetGameDataFromSave.currentLevel = currentMap.levels[lastLevelIndex];
                    // Records the new furthest level so that PressBack can return to it.
                    backToLastPlace = currentLevels.Find(level => level._id == SaveController.Instance.GetGameDataFromSave.currentLevel);

                    FillLevels();
                    return LevelRepository.Instance.GetLevelData(currentMap.levels[lastLevelIndex]);
                }
                else
                {
                    // Example: replaying index 4 of a 5-level map reaches this end-of-map branch.
                    if (currentLevelIndex >= currentMap.levels.Count - 1)
                    {
                        if (CheckLastLevelByReRunMap)
                        {
                            // Looks up the next index written as a string; with mapIndex 1 it
                            // looks for the key "2". When that key is absent, the same level is
                            // returned again.
                            if (!maps.ContainsKey((mapIndex + 1).ToString()))
                            {
                                return LevelRepository.Instance.GetLevelData(currentMap.levels[currentLevelIndex]);
                            }
                        }

                        // SwitchNextMap replaces currentMap, so levels[0] is the first level of
                        // the following map.
                        SwitchNextMap();
                        return LevelRepository.Instance.GetLevelData(currentMap.levels[0]);
                    }
                    else
                    {
                        return LevelRepository.Instance.GetLevelData(currentMap.levels[currentLevelIndex + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// The getter is false when no window has been registered; the setter needs
        /// SetActiveInfoWindow to have run first.
        /// </summary>
        public bool ActiveInfoWindowState {
            get {
                return activeInfoWindow != null && activeInfoWindow.isActiveAndEnabled;
            }
            set {
                activeInfoWindow.SetActive(value);
            }
        }
        
        #endregion

        #region Level Data
        public LevelData CurrentLevel
        {
            get => currentLevel;
            private set => currentLevel = value;
        }

        /// <summary>
        /// Reads and writes the save data directly, so changes persist the next time the save
        /// controller saves.
        /// </summary>
        private string CurrentSavedMap
        {
            get => SaveController.Instance.GetGameDataFromSave.currentMap;
            set => SaveController.Instance.GetGameDataFromSave.currentMap = value;
        }

        /// <summary>
        /// With a previousLevel, this is true only when CheckLastLevelByReRunMap holds and that
        /// level is either not in the displayed map or is its final entry. Without one, it compares
        /// the saved level id with the displayed map's last id.
        /// </summary>
        public bool IsCurrentLevelLast
        {
            get {
                if (previousLevel != null)
                {
                    return CheckLastLevelByReRunMap && (
                        currentMap.levels.All(id => id != previousLevel._id) || 
                        currentMap.levels.FindIndex(lvl => lvl == previousLevel._id) == currentMap.levels.Count - 1);
                }
                else
                {
                    return SaveController.Instance.GetGameDataFromSave.currentLevel == currentMap.levels[currentMap.levels.Count - 1];
                }
            }
        }

        /// <summary>
        /// True when no level is current. Otherwise it is true only when the current level's saved
        /// progress has an empty type and the current level is not the saved current level.
        /// </summary>
        private bool CheckLastLevelByReRunMap
        {
            get
            {
                if (CurrentLevel == null)
                {
                    return true;
                }
                return string.IsNullOrEmpty(SaveController.Instance.LevelProgress(CurrentLevel._id).type) && SaveController.Instance.GetGameDataFromSave.currentLevel != CurrentLevel._id;
            }
        }

        /// <summary>
        /// previousLevel must be captured first, and NextLevel must be read before CurrentLevel is
        /// reassigned, because NextLevel looks up currentLevel._id.
        /// </summary>
        public void CompleteCurrentLevel()
        {
            SelectedLevel.SelectLevel(false);

            previousLevel = CurrentLevel;
            CurrentLevel = NextLevel;

            // On the saved map the cursor is clamped: lastLevelIndex 3 on a 3-level map selects
            // button 2. While browsing, the button at the new level's index is selected.
            SelectedLevel = isActualMap ? levels[lastLevelIndex <= currentMap.levels.Count-1 ? lastLevelIndex : lastLevelIndex-1] : levels[currentMap.levels.FindIndex(level => level == currentLevel._id)];
        }
        #endregion

        /// <summary>
        /// Lets each button refresh its own progress display.
        /// </summary>
        public void UpdateUserProgress()
        {
            foreach (var level in levels)
            {
                level.UpdateUserProgress();
            }
        }

        /// <summary>
        /// Also runs on every OnDefferSettings event, which keeps the badge in step with the
        /// settings controller.
        /// </summary>
        private void UpdateNotification()
        {
            settingsUpdateNotification.SetActive(SettingsController.Instance.HasNewSettings);
        }

        /// <summary>
        /// Unhighlights and hides every button in the pool; callers refill it afterwards.
        /// </summary>
        private void ResetSelection()
        {
            foreach (var item in levels)
            {
                item.SelectLevel(false);
                item.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clicking the already selected level starts it, but only while homeButton is
        /// interactable. SetControlsInteractable(false) clears that during scene loads.
        /// </summary>
        public void SelectLevel(GameObject chosenObj)
        {
            LevelSelectGUI level = chosenObj.GetComponent<LevelSelectGUI>();
            
            if (SelectedLevel != null)
            {
                if (SelectedLevel.Data._id == level.Data._id && homeButton.interactable)
                {
                    PlayLevel();
                }

                SelectedLevel.SelectLevel(false);
            }

            // An unavailable level falls back to the button of the furthest level reached.
            SelectedLevel = level.isLevelAvaliable ? level : levels[lastLevelIndex];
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
        /// Saves both stores and stops statistics before quitting. The 2.5 second wait is in real
        /// time, so it is not affected by timeScale.
        /// </summary>
        public void ExitGame()
        {
            SaveController.Instance.SaveObject();
            SettingsController.Instance.SaveObject();
            Statistics.statistics.Stop();

            // Starting the coroutine by name requires Exit to stay an IEnumerator method on this
            // behaviour.
            StartCoroutine(nameof(Exit), 2.5f);
        }

        private System.Collections.IEnumerator Exit(float time)
        {
            yield return new WaitForSecondsRealtime(time);

            Application.Quit();
        }

        /// <summary>
        /// Restores the just-completed level so that a restart replays it instead of the level
        /// NextLevel advanced to.
        /// </summary>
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
        /// Controls are disabled until SceneLoadController reports the scene as loaded. The load
        /// callback fills in a localized message and returns true.
        /// </summary>
        public virtual void StartLevel(LevelData levelData)
        {
                SetControlsInteractable(false);

                previousLevel = null;
                CurrentLevel = levelData;
                QuestController.Instance.SetPreviousScene(QuestController.Instance.CurrentScene);
                SceneLoadController.Instance.LoadScene("Baloon", (out string msg) => { msg = LanguageControl.languagecontrol.GetbyIndex("quest_label_28"); return true; });
                SceneLoadController.Instance.OnSceneLoaded += () => SetControlsInteractable(true);
        }

        /// <summary>
        /// Also refreshes the energy controls, so currentMap and maps must already be set.
        /// </summary>
        private void GetLevelsForSelectedMap()
        {
            currentLevels.Clear();

            foreach (var level in currentMap.levels.Select(item => LevelRepository.Instance.GetLevelData(item)).Where(lvl => lvl != null))
            {
                currentLevels.Add(level);
            }

            SetMapNavigateButtons();
        }

        /// <summary>
        /// The container is picked by the map's position in the maps key order.
        /// </summary>
        private void FillUIButtons(string nameOfMap)
        {
            levels.Clear();

            foreach (var item in GetMapButtunsContainer(nameOfMap).buttons)
            {
                levels.Add(item.GetComponent<LevelSelectGUI>());
            }
        }

        private ButtonsContainer GetMapButtunsContainer(string nameOfMap)
        {
            return GetContainers().ChooseContainer(maps.Keys.ToList().IndexOf(nameOfMap));
        }

        /// <summary>
        /// Builds other than these three return null.
        /// </summary>
        private ButtonsContainers GetContainers()
        {
            switch (VersionController.Instance.Build)
            {
                case Build.Obolochka:
                    return containersVNR;
                case Build.Taldania:
                    return containersNaurasha;
                case Build.Magnet:
                    return containersMagnet;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Example: on the saved map with 5 levels and lastLevelIndex 2, buttons 0 and 1 are
        /// completed. Button 2 is completed and then marked last, and buttons 3 and 4 are
        /// incomplete. While browsing, every button is completed. Spare buttons beyond the level
        /// count are hidden.
        /// </summary>
        private void FillLevels()
        {
            int i = 0;
            for (; i < currentLevels.Count; i++)
            {
                levels[i].SetData(currentLevels[i]);

                if (isActualMap)
                {
                    if (i <= lastLevelIndex)
                    {
                        levels[i].CompletedLevel();
                    }

                    if (i == lastLevelIndex)
                    {
                        levels[i].LastLevel();
                    }

                    if (i > lastLevelIndex)
                    {
                        levels[i].IncompletedLevel();
                    }
                }
                else
                {
                    levels[i].CompletedLevel();
                }
            }

            for (; i < levels.Count(); i++)
            {
                levels[i].SetActive(false);
            }
        }

        /// <summary>
        /// The Taldania build ignores destination and always goes to Main, leaving the quest scene
        /// and setting the loading style from the language. Other builds log the Out and In events
        /// and load destination.
        /// </summary>
        public void ExitMap(string destination)
        {
            AudioManager.ClickSound();
            SetControlsInteractable(false);
            QuestController.ShutUpEveryoneNPC();
            if (VersionController.Instance.Build == Build.Taldania)
            {
                EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "Map");
                EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "Main");
                QuestController.Instance.LeaveScene();
                SceneLoadController.Instance.LoadScene("Main", (out string msg) => { msg = LanguageControl.languagecontrol.GetbyIndex("interface_label_175"); return true; });
                SceneLoadController.Instance.SetStyle(Style.classic, SettingsController.GameSettings._language.ToString());

                return;
            }
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "Map");
            EventProcessor.Instance.AddEvent(UserEventType.EventType.In, destination);
            SceneLoadController.Instance.LoadScene(destination, (out string msg) => { msg = LanguageControl.languagecontrol.GetbyIndex("interface_label_168"); return true; });
        }

        /// <summary>
        /// Loading Angar or Main destroys the map object. Any other scene shows the map only when
        /// Map is the active scene.
        /// </summary>
        protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "Angar" || scene.name == "Main")
            {
                Destroy(Instance.gameObject);
                Instance = null;
                return;
            }

            Show(SceneManager.GetActiveScene().name == "Map");
        }

        /// <summary>
        /// When a level was played, this finds the map that contains it, rebuilds that map's view
        /// and replays the level. Otherwise it leaves the map as the build requires: Main for
        /// Taldania, Angar for Obolochka, hiding for Magnet and nothing for the rest.
        /// </summary>
        public void PressBack()
        {
                AudioManager.ClickSound();
            if (!string.IsNullOrEmpty(backToLastPlace._id))
            {
                // First throws if no map contains the level.
                string nameOfMap = maps.First(map => map.Value.levels.Contains(backToLastPlace._id)).Key;
                mapIndex = maps.Keys.ToList().IndexOf(nameOfMap);
                ResetSelection();

                currentMap = maps[nameOfMap];

                FillUIButtons(nameOfMap);

                if (nameOfMap == CurrentSavedMap)
                {
                    isActualMap = true;
                    NextMapSwitch.SetActive(false);

                    if (mapIndex != 0)
                    {
                        PreviousMapSwitch.SetActive(true);
                    }

                    // Rebuilds the cursor from the save, mapping FINAL_LEVEL to the last index.
                    lastLevelIndex = SaveController.Instance.GetGameDataFromSave.currentLevel == FINAL_LEVEL
                        ? currentMap.levels.Count - 1
                        : currentMap.levels.FindIndex(level =>
                            level == SaveController.Instance.GetGameDataFromSave.currentLevel);
                }
                else
                {
                    isActualMap = false;
                    PreviousMapSwitch.SetActive(mapIndex != 0);
                    NextMapSwitch.SetActive(true);
                }

                // FillUIButtons has already swapped the pool, so this index refers to the rebuilt
                // map's buttons.
                SelectedLevel = levels[currentMap.levels.IndexOf(backToLastPlace._id)];

                GetLevelsForSelectedMap();
                FillLevels();

                // Goes through PlayLevel, so the save, the quest reset and backToLastPlace are all
                // refreshed again.
                PlayLevel();
            }
            else
            {
                switch (VersionController.Instance.Build)
                {
                    case Build.Taldania:
                        ExitMap("Main");
                        break;
                    case Build.Obolochka:
                        ExitMap("Angar");
                        break;
                    default:
                        break;
                    case Build.Magnet:
                        Show(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing without a selection. Otherwise it silences NPCs, clears quests, hides
        /// subtitles and the info window, then saves before loading. The selected level is
        /// remembered for PressBack.
        /// </summary>
        public virtual void PlayLevel()
        {
            AudioManager.ClickSound();

            if (SelectedLevel == null) {
                return;
            }

            QuestController.ShutUpEveryoneNPC();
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
        /// Outside Taldania, a map is kept when its fromStage is at most the quest stage, or when
        /// it is the saved map. Example: stage 1 with A(fromStage 0), B(2) and C(5), where B is
        /// saved, keeps A then B. Taldania keeps every map. Both cases sort by fromStage.
        /// </summary>
        private Dictionary<string, LevelMapData> FilterMaps(Dictionary<string, LevelMapData> levelsmap)
        {
            if (VersionController.Instance.Build != Build.Taldania)
            {
                return levelsmap.Where(map => map.Value.fromStage <= QuestController.Instance.Stage || map.Key == CurrentSavedMap).OrderBy(map => map.Value.fromStage).ToDictionary(map => map.Key, map => map.Value);
            }
            else
            {
                return levelsmap.OrderBy(map => map.Value.fromStage).ToDictionary(map => map.Key, map => map.Value);
            }
        }

        /// <summary>
        /// Falls back to the first map when none is saved, and to that map's first level when no
        /// level is saved. Otherwise the cursor is taken from the saved level id.
        /// </summary>
        protected void Init()
        {
            maps = LevelMapRepositoryContainer.Instance.CurrentController(QuestController.Instance.CurrentGameStagesId).LevelsData;
            maps = FilterMaps(maps);

            if (string.IsNullOrEmpty(CurrentSavedMap))
            {
                CurrentSavedMap = maps.First().Key;
            }

            currentMap = maps[CurrentSavedMap];

            if (string.IsNullOrEmpty(SaveController.Instance.GetGameDataFromSave.currentLevel))
            {
                SaveController.Instance.GetGameDataFromSave.currentLevel = currentMap.levels[0];
            }
            else
            {
                if (SaveController.Instance.GetGameDataFromSave.currentLevel != FINAL_LEVEL)
                {
                    lastLevelIndex = currentMap.levels.FindIndex(level => level == SaveController.Instance.GetGameDataFromSave.currentLevel);
                }
                else
                {
                    lastLevelIndex = currentMap.levels.Count - 1;
                }
            }

            // Init always opens on the saved map, so the button states follow the cursor.
            isActualMap = true;

            InitMap();

            // The last four characters of the picture name are removed, so "forest.png" loads
            // "image/maps/forest".
            background.sprite = Resources.Load<Sprite>("image/maps/" + (currentMap.picture).Remove((currentMap.picture).Length - 4));
        }

        /// <summary>
        /// Enlarges the first button and the last button whose WindowShowed is true by 1.5. It then
        /// selects the cursor's button, or shows the finish button when the map is finished. The
        /// previous-map switch is enabled unless this is the first map.
        /// </summary>
        private void InitMap()
        {
            GetLevelsForSelectedMap();
            FillUIButtons(SaveController.Instance.GetGameDataFromSave.currentMap);
            FillLevels();
            levels.First().MultiplySize(1.5f);
            levels.Last(level => level.WindowShowed).MultiplySize(1.5f);

            if (SaveController.Instance.GetGameDataFromSave.currentLevel != FINAL_LEVEL)
            {
                SelectedLevel = levels[lastLevelIndex];
            }
            else
            {
                ShowFinishButton();
            }

            mapIndex = maps.Keys.ToList().FindIndex(map => map == CurrentSavedMap);
            if (mapIndex != 0)
            {
                PreviousMapSwitch.SetActive(true);
            }
        }

        /// <summary>
        /// Energy cost of the saved map, even while another map is displayed.
        /// </summary>
        public int EnergyMax
        {
            get
            {
                return maps[CurrentSavedMap].energy;
            }
        }

        /// <summary>
        /// With a positive cost, the slider is shown with that cost as its maximum. The energy
        /// controls are hidden when the cost is zero or when the saved map has no next map.
        /// </summary>
        protected void SetMapNavigateButtons()
        {
            int energyMax = EnergyMax;

            if (energyMax > 0)
            {
                energySlider.gameObject.SetActive(true);
                energyButton.SetActive(true);
                energySlider.maxValue = energyMax;
                energySlider.value = SaveController.Instance.Energy;
            }
            else
            {
                energySlider.gameObject.SetActive(false);
                energyButton.SetActive(false);
                energySlider.maxValue = 0;
            }

            // Syncs the slider with the stored energy and trims any surplus above the new maximum.
            ChangeEnergy(0);

            if (string.IsNullOrEmpty(maps[CurrentSavedMap].next))
            {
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
        /// The amount parameter is ignored; only the stored energy is read. Example: energy 12 with
        /// a maximum of 10 consumes 2, and with a maximum of 0 all stored energy is consumed. The
        /// test view is hidden once the map is finished and energy reaches the maximum.
        /// </summary>
        private void ChangeEnergy(int amount)
        {
            int actualEnergy = SaveController.Instance.Energy;
            energySlider.value = actualEnergy;
            if (actualEnergy > energySlider.maxValue)
            {
                Rewards.Instance.ConsumeEnergy(actualEnergy - (int)energySlider.maxValue);
            }
            if (IsCurrentLevelLast && actualEnergy >= energySlider.maxValue && SaveController.Instance.GetGameDataFromSave.currentLevel == FINAL_LEVEL && TestView.Instance != null)
            {
                TestView.Instance.ShowTestView(false);
            }
        }

        /// <summary>
        /// Skips the test while the success button is visible or the test view is already shown.
        /// </summary>
        public void Test()
        {
            if (SuccessButton.activeSelf || TestController.Instance.TestGuiView.isActiveAndEnabled)
            {
                return;
            }

            TestController.Instance.TestByAvailableTestsByStage(null);
        }

        /// <summary>
        /// Unlike Test, this does not check the success button or the test view.
        /// </summary>
        public void TestDisabled()
        {
            TestController.Instance.TestByAvailableTestsByStage(null);
        }

        /// <summary>
        /// FillUIButtons must run before the cursor's button is selected, since selection indexes
        /// the new pool. Reaching the saved map restores the cursor from the save, re-enables Play
        /// and hides the next switch. On any other map, isActualMap stays as it was.
        /// </summary>
        public void SwitchNextMap()
        {
            mapIndex++;
            ResetSelection();
            string nameOfMap = maps.Keys.ToList()[mapIndex];
            currentMap = maps[nameOfMap];
            PreviousMapSwitch.SetActive(true);

            FillUIButtons(nameOfMap);

            if (nameOfMap == CurrentSavedMap)
            {
                isActualMap = true;

                if (SaveController.Instance.GetGameDataFromSave.currentLevel == FINAL_LEVEL)
                {
                    lastLevelIndex = currentMap.levels.Count - 1;
                }
                else
                {
                    lastLevelIndex = currentMap.levels.FindIndex(level => level == SaveController.Instance.GetGameDataFromSave.currentLevel);
                }

                SelectedLevel = levels[lastLevelIndex];
                SetPlayButtonInteractable(true);
                NextMapSwitch.SetActive(false);
            }

            GetLevelsForSelectedMap();
            FillLevels();
        }

        /// <summary>
        /// Earlier maps are view-only: Play is disabled and every level shows as completed. The
        /// previous switch is hidden at the first map.
        /// </summary>
        public void SwitchPreviousMap()
        {
            mapIndex--;
            ResetSelection();

            SetPlayButtonInteractable(false);

            isActualMap = false;

            string nameOfMap = maps.Keys.ToList()[mapIndex];
            currentMap = maps[nameOfMap];

            GetLevelsForSelectedMap();
            FillUIButtons(nameOfMap);
            FillLevels();

            if (mapIndex == 0)
            {
                PreviousMapSwitch.SetActive(false);
            }

            NextMapSwitch.SetActive(true);
        }
    }
}
