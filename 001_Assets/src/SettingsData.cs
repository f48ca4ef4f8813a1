/*
 * Serializable settings container whose Empty factory starts it with a non-null, empty list of
 * entries.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SettingsData : MongoDbData
{
    public List<MongoDbData> Settings;

    public static SettingsData Empty()
    {
        return new SettingsData
        {
            Settings = new List<MongoDbData>()
        };
    }
}
