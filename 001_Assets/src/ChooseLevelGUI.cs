/*
 * Dropdown of the levels in the current game stages, ordered by each map's fromStage, with a
 * leading entry whose id and type are null. Awake builds the list and selects the saved level, or
 * the last level of the last map when the saved value is "Finished". currentMapId follows the map
 * id of the selected level. A language change rebuilds the list and relabels the caption.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChooseLevelGUI : DropDownView
{
    public string currentMapId;

    public static ChooseLevelGUI Instance { get; private set; }

    [SerializeField] private Sprite image;

    private readonly List<SerializableData> mapList = new List<SerializableData>();

    /// <summary>
    /// Instance is set in the constructor, before Awake runs.
    /// </summary>
    public ChooseLevelGUI()
    {
        Instance = this;
    }

    private void Awake()
    {
        BuildDropdown();
        // With no saved level, the selection step is skipped and currentMapId stays unset.
        if (string.IsNullOrEmpty(SaveController.Instance.GetGameDataFromSave.currentLevel)) 
            return;

        // "Finished" maps to the last level of the map with the highest fromStage.
        var currentLevel = (SaveController.Instance.GetGameDataFromSave.currentLevel == "Finished" ?
                       LevelMapRepositoryContainer.Instance.CurrentController(QuestController.Instance.CurrentGameStagesId)
                                                          .LevelsData.Values.OrderBy(map => map.fromStage).ToList().Last().levels.Last() : SaveController.Instance.GetGameDataFromSave.currentLevel);
        var lvl = LevelRepository.Instance.GetLevelData(currentLevel);
        CurrentData = new SerializableData
        {
            _id = SaveController.Instance.GetGameDataFromSave.currentMap,
            type = currentLevel,
            label = lvl.label,
            version = dropdown.options.FindIndex(option => 
                option.text == LanguageControl.languagecontrol.GetbyIndex(lvl.label))
        };
        dropdown.captionText.GetComponent<BuildableCaptionTranslate>().SetUpdateTextMethod(
            _ => LanguageControl.languagecontrol.GetbyIndex(CurrentData.label));
        dropdown.value = CurrentData.version;
        currentMapId = mapList.Find(map => map.type == CurrentData.type)._id;
    }

    private void Start()
    {
        Assets.Scripts.Naurasha.SelectLanguageController.LanguageChanged += BuildDropdown;
        Assets.Scripts.Naurasha.SelectLanguageController.LanguageChanged += UpdateLabel;
    }

    private void OnDestroy()
    {
        Assets.Scripts.Naurasha.SelectLanguageController.LanguageChanged -= BuildDropdown;
        Assets.Scripts.Naurasha.SelectLanguageController.LanguageChanged -= UpdateLabel;
    }

    public void BuildDropdown()
    {
        // All three collections are cleared, so rebuilding on a language change does not duplicate
        // options.
        mapList.Clear();
        dropdown.options.Clear();
        reverseDictionary.Clear();
        mapList.Add(new SerializableData
        {
            _id = null,
            type = null,
            label = "interface_label_291"
        });

        foreach (var map in LevelMapRepositoryContainer.Instance.CurrentController(QuestController.Instance.CurrentGameStagesId).LevelsData.Values.OrderBy(map => map.fromStage).ToList())
        {
            foreach (var level in map.levels)
            {
                mapList.Add(new SerializableData
                {
                    _id = map._id,
                    type = level,
                    label = LevelRepository.Instance.GetLevelData(level).label
                });
            }
        }

        SetUp(mapList, image);
    }

    public override void OnClick()
    {
        base.OnClick();
        // Looks up the map id for CurrentData.type; the leading entry, whose type is null, gives a
        // null id.
        currentMapId = mapList.Find(map => map.type == CurrentData.type)._id;
    }

    public void UpdateLabel()
    {
        // An empty label falls back to the same key as the leading entry.
        dropdown.captionText.text = LanguageControl.languagecontrol.GetbyIndex(string.IsNullOrEmpty(CurrentData.label) ? "interface_label_291" : CurrentData.label);
    }

    public void CloseDropdown()
    {
        // Restores the stored selection and removes the canvas of the opened list.
        dropdown.value = CurrentData.version;
        if (dropdown.GetComponentInChildren<Canvas>() != null)
            Destroy(dropdown.GetComponentInChildren<Canvas>().gameObject);
    }
}
