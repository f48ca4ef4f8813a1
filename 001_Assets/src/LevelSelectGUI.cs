/*
 * A level map button that shows one level's name, id and the player's saved progress, and allows
 * selection only once the level is unlocked. SetData binds a LevelData and fills the labels.
 * UpdateUserProgress reads the fact totals, best time and attempt count from the save.
 * CompletedLevel marks the button as available and enables its road toggles; until then,
 * SelectLevel does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectGUI : DataBinded
{
    [SerializeField]
    private Text id;
    [SerializeField]
    private Text label;
    [SerializeField]
    private Image buttonStarImage;
    [SerializeField]
    private Image androidButtonStarImage;
    [SerializeField]
    private Sprite disabledLevelImage;
    [SerializeField]
    private Sprite completedLevelImage;
    [SerializeField]
    private GameObject selectedLevelObject;
    [SerializeField]
    private Sprite lastLevelImage;
    [SerializeField]
    private GameObject[] road;
    [SerializeField]
    private Text completeFacts;
    [SerializeField]
    private Text facts;
    [SerializeField]
    private Text bestTimeLevel;
    [SerializeField]
    private Text tryingFlight;
    [SerializeField]
    private CollectItemMapView collectItemMapView;
    public bool isLevelAvaliable { get; private set; }
    public LevelData Data { get; set; }

    void Awake()
    {
        isLevelAvaliable = false;
    }

    public override void SetData(object data)
    {
        gameObject.SetActive(true);
        Data = data as LevelData;
        base.SetData(Data);
        // The object is activated and bound to the base even when data is not a LevelData; the
        // labels then keep their old text.
        if (Data == null)
            return;

        label.text = LanguageControl.languagecontrol.GetbyIndex(Data.label);
        id.text = Data._id;

        UpdateUserProgress();
    }

    public void UpdateUserProgress()
    {
        // Facts for the level's stage; the total and the collected count shown below both come
        // from this one key list.
        List<string> factsData = FactsController.Instance.Filter(GameStagesControllersContainer.Instance.CurrentStageData(Data.stage)).Keys.ToList();
        collectItemMapView.SetDataElements(LevelController.FindItemsForLevel(Data), Data._id);
        completeFacts.text = SaveController.Instance.QuantityCollectFactOnLevel(factsData).ToString();
        facts.text = factsData.Count.ToString();
        // The save reuses the progress type field for the best flight time string and the version
        // field for the number of tries.
        bestTimeLevel.text = SaveController.Instance.LevelProgress(Data._id).type;
        tryingFlight.text = SaveController.Instance.LevelProgress(Data._id).version.ToString();
    }

    public void FreeData()
    {
        Data = null;
        base.SetData(null);
        isLevelAvaliable = false;
    }

    public override void EditData()
    {
        SelectLevel(false);
        LevelMap.Instance.StartLevel(Data);
    }

    public void SelectLevel(bool state)
    {
        // Levels not yet marked completed ignore selection, so neither the play button nor the
        // highlight changes.
        if (!isLevelAvaliable)
            return;

        LevelMap.Instance.SetPlayButtonInteractable(true);
        selectedLevelObject.SetActive(state);
    }

    public void LastLevel()
    {
        buttonStarImage.sprite = lastLevelImage;
    }

    public void CompletedLevel()
    {
        buttonStarImage.sprite = completedLevelImage;
        foreach(var level in road)
        {
            if(level != null)
                level.GetComponent<Toggle>().interactable = true;
        }
        // Only this method makes the level available; FreeData resets it to false.
        isLevelAvaliable = true;
    }

    public void IncompletedLevel()
    {
        buttonStarImage.sprite = disabledLevelImage;
        foreach (var level in road)
            if (level != null)
                level.GetComponent<Toggle>().interactable = false;
    }

    public void MultiplySize(float multiplier)
    {
        buttonStarImage.gameObject.transform.localScale *= multiplier;
    }

    public void SetActive(bool state)
    {
        window.SetActive(state);
    }
}
