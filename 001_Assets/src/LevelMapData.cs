using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelMapData : ItemData
{
    /// <summary>
    /// Список уровней в локации.
    /// </summary>
    [SerializeField] internal List<string> levels;
    /// <summary>
    /// Id of the next location.
    /// </summary>
    [SerializeField] internal string next;
    [SerializeField] internal int energy;
}
