/*
 * Serializable level: its terrain, creator list, stage number and location name.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LevelData : SerializableData
{
    public TerrainData terrain;
    public List<CreatorData> creators;
    public int stage;
    public string location;
}
