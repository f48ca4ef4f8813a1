/*
 * Holds tunable numeric settings for the cards app as a ScriptableObject asset made from the Unity
 * Create menu; each serialized protected field is exposed through a read-only property, so other
 * code can read the values but not change them through this class.
 */
namespace CardsApp.Configs
{
    using UnityEngine;

    [CreateAssetMenu(menuName = "CardsApp/Configs/CardsAppConfig", fileName = "CardsAppConfig")]
    public class CardsAppConfig : ScriptableObject
    {
        /// <summary>
        /// These initializers only seed newly created assets, and values saved in an existing asset
        /// override them.
        /// </summary>
        [SerializeField] protected int lessonElementsCountMax = 20;
        [SerializeField] protected int energyCanvasLayerDefault = 30;
        [SerializeField] protected int locksCount = 3;
        [SerializeField] protected int finatalStageTutorial = 3;
        [SerializeField] protected int energyDisplayedCountMax = 9999;
        [SerializeField] protected int themeOneLockCost = 50;
        [SerializeField] protected int cardOneLockCost = 10;

        public int LessonElementsCountMax => lessonElementsCountMax;
        public int EnergyCanvasLayerDefault => energyCanvasLayerDefault;
        public int LocksCount => locksCount;
        public int FinatalStageTutorial => finatalStageTutorial;
        public int EnergyDisplayedCountMax => energyDisplayedCountMax;
        public int ThemeOneLockCost => themeOneLockCost;
        public int CardOneLockCost => cardOneLockCost;
    }
}
