/*
 * Supplies the inspector-assigned mission boxes, copied into a new list, as the loader's button
 * boxes at Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionLoaderMain : NaurashaMissionLoader
{
    [SerializeField] private List<MissionBox> missionBoxes;

    protected override void InitButtonBoxes()
    {
        buttonBoxes = new List<MissionLoadingGUI>(missionBoxes);
    }
}
