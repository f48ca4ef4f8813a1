/*
 * Preloads speech for only Mission1, Mission2, Mission3 and Mission5, not for every entry in
 * NaurashaMainControl.missionDictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class NaurashaJapanAudioPreloader : NaurashaAudioPreloader
{
    protected override void CreateListOfSpeeches()
    {
        speechesToLoad = new List<string>
        {
            NaurashaMainControl.missionDictionary[MissionBox.Mission.Mission1],
            NaurashaMainControl.missionDictionary[MissionBox.Mission.Mission2],
            NaurashaMainControl.missionDictionary[MissionBox.Mission.Mission3],
            NaurashaMainControl.missionDictionary[MissionBox.Mission.Mission5]
        };
    }
}
