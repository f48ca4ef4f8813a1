/*
 * Binds one level to a map button. SetData fills in the title, id and saved progress, and the map
 * controller marks the level as completed, incomplete or last. Selecting or editing the button
 * starts that level through LevelMap. isLevelAvaliable starts false and only CompletedLevel sets
 * it, so only completed levels can be selected.
 */
using Assets.Scripts.Baloon;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Baloon
{
    public class LevelSelectGUI : DataBinded
    {
        [SerializeField]
        private Text id = null;
        [SerializeField]
        private Text label = null;
        [SerializeField]
        private Image buttonStarImage = null;
        [SerializeField]
        private Image androidButtonStarImage = null;
        [SerializeField]
        private Sprite disabledLevelImage = null;
        [SerializeField]
        private Sprite completedLevelImage = null;
        [SerializeField]
        private GameObject selectedLevelObject = null;
        [SerializeField]
        private Sprite lastLevelImage = null;
        [SerializeField]
        private GameObject[] road = null;
        [SerializeField]
        private Text completeFacts = null;
        [SerializeField]
        private Text facts = null;
        [SerializeField]
        private Text bestTimeLevel = null;
        [SerializeField]
        private Text tryingFlight = null;
        [SerializeField]
        private CollectItemMapView collectItemMapView = null;

        public LevelData Data { get; set; }
        public bool isLevelAvaliable { get; private set; }

        private void Awake()
        {
            isLevelAvaliable = false;
        }

        /// <summary>
        /// Activates the object before binding; a null or non-LevelData value clears the base
        /// binding and leaves the labels as they were.
        /// </summary>
        public override void SetData(object data)
        {
            gameObject.SetActive(true);
            Data = data as LevelData;
            base.SetData(Data);
            if (Data == null)
            {
                return;
            }

            label.text = LanguageControl.languagecontrol.GetbyIndex(Data.label);
            id.text = Data._id;
            UpdateUserProgress();
        }

        public void UpdateUserProgress()
        {
            // Facts are those FactsController keeps for the level's stage; the number collected so
            // far comes from the save.
            var facts = FactsController.Instance.Filter(GameStagesControllersContainer.Instance.CurrentStageData(Data.stage)).Keys.ToList();
            var levelItems = LevelController.FindItemsForLevel(Data);

            collectItemMapView.SetDataElements(levelItems, Data._id);

            completeFacts.text = SaveController.Instance.QuantityCollectFactOnLevel(facts).ToString();
            this.facts.text = facts.Count.ToString();
            // Best time and attempt count come from the progress record's type and version fields,
            // as written by AirBaloonController.
            bestTimeLevel.text = SaveController.Instance.LevelProgress(Data._id).type;
            tryingFlight.text = SaveController.Instance.LevelProgress(Data._id).version.ToString();
        }

        /// <summary>
        /// Unbinds the level and makes it unselectable again.
        /// </summary>
        public void FreeData()
        {
            Data = null;
            base.SetData(null);
            isLevelAvaliable = false;
        }

        public override void EditData()
        {
            // Clears the selection before starting the level.
            this.SelectLevel(false);
            LevelMap.Instance.StartLevel(Data);
        }

        public void SelectLevel(bool state)
        {
            // Only completed levels turn on the play button and show the selection marker.
            if (isLevelAvaliable)
            {
                LevelMap.Instance.SetPlayButtonInteractable(true);
                selectedLevelObject.SetActive(state);
            }
        }

        public void LastLevel()
        {
            buttonStarImage.sprite = lastLevelImage;
        }

        public void CompletedLevel()
        {
            buttonStarImage.sprite = completedLevelImage;

            // Enables the toggles on this level's road pieces; null entries are skipped.
            foreach(var item in road)
            {
                if (item != null)
                {
                    item.GetComponent<Toggle>().interactable = true;
                }
            }

            isLevelAvaliable = true;
        }

        public void IncompletedLevel()
        {
            // Does not reset isLevelAvaliable; FreeData does that.
            buttonStarImage.sprite = disabledLevelImage;

            foreach (var item in road)
            {
                if (item != null)
                {
                    item.GetComponent<Toggle>().interactable = false;
                }
            }
        }

        public void MultiplySize(float multiplier)
        {
            // Scaling adds up across calls: two calls with 1.5 give 2.25.
            buttonStarImage.gameObject.transform.localScale *= multiplier;
        }

        public void SetActive(bool state)
        {
            // window comes from DataBinded.
            this.window.SetActive(state);
        }
    }
}
