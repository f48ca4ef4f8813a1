using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class LevelContainer : MongoDbData
{
    /// <summary>
    /// Наборы уровней.
    /// </summary>
    public List<LevelData> items;

    [JsonConstructor]
    public LevelContainer(List<LevelData> items)
    {
        this.items = items;
    }

    /// <summary>
    /// Получить данные уровня по id
    /// </summary>
    /// <param name="levelId"> id</param>
    /// <returns>Данные уровня</returns>
    public LevelData GetLevelData(string levelId)
    {
        // Returns null when no level has the id; a null items list throws.
        return items.Find(lvl => lvl._id == levelId);
    }
}
