/*
 * Fills the base loader's button list from the missions set in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class MissionLoaderMain : NaurashaMissionLoader
    {
        [SerializeField]
        private List<MissionBox> missionBoxes;

        protected override void InitButtonBoxes()
        {
            // Copies the serialized list, so later changes to buttonBoxes leave missionBoxes
            // unchanged.
            buttonBoxes = new List<MissionLoadingGUI>(missionBoxes);
        }
    }
}
