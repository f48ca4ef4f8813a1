/*
 * Models card progress records. CardsData is the serializable record with state, tags and
 * listening history, and CardsDataSnapshot is a struct copy of it. Both copy constructors make a
 * new tags list, so later edits to one copy don't reach the other. Both take product from
 * SaveController.Instance.CurrentProduct rather than from the source card. The implicit operator
 * lets a CardsData be passed wherever a snapshot is expected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public struct CardsDataSnapshot
{
    public string id;
    public int version;
    public CardsState state;
    public List<string> tags;
    public string listeningDateTime;
    public int listeningCount;
    public string product;
    public string DLC;

    /// <summary>
    /// The source's tags must not be null, since List's copy constructor rejects null.
    /// </summary>
    public CardsDataSnapshot(CardsData data)
    {
        id = data._id;
        version = data.version;
        state = data.state;
        tags = new List<string>(data.tags);
        listeningDateTime = data.listeningDateTime;
        listeningCount = data.listeningCount;
        product = SaveController.Instance.CurrentProduct;
        DLC = data.dlc;
    }
}

[Serializable]
public class CardsData : MongoDbData
{
    public CardsState state;
    public List<string> tags;
    public string listeningDateTime;
    public int listeningCount;
    public string product;

    public CardsData(CardsData data)
    {
        _id = data._id;
        version = data.version;
        state = data.state;
        tags = new List<string>(data.tags);
        listeningDateTime = data.listeningDateTime;
        listeningCount = data.listeningCount;
        product = SaveController.Instance.CurrentProduct;
        this.dlc = data.dlc;
    }

    /// <summary>
    /// Builds a fresh card for the current product with an empty dlc string. The given tags list is
    /// copied, not kept.
    /// </summary>
    public CardsData(CardsState cardsState, List<string> tags, string listeningDateTime, string id, int version, int listeningCount)
    {
        _id = id;
        this.version = version;
        state = cardsState;
        this.tags = new List<string>(tags);
        this.listeningDateTime = listeningDateTime;
        this.listeningCount = listeningCount;
        product = SaveController.Instance.CurrentProduct;
        dlc = "";
    }

    /// <summary>
    /// Json.NET hands over the raw token and each field is read by name. state arrives as an
    /// integer and is cast to CardsState. product comes from the token here, not from
    /// SaveController.
    /// </summary>
    [JsonConstructor]
    public CardsData(JToken jToken)
    {
        _id = jToken.Value<string>("_id");
        version = jToken.Value<int>("version");
        state = (CardsState)jToken.Value<int>("state");
        // A missing tags array falls back to an empty list.
        tags = new List<string>(jToken.Value<JArray>("tags")?.ToObject<List<string>>() ?? new List<string>());
        listeningDateTime = jToken.Value<string>("listeningDateTime");
        listeningCount = jToken.Value<int>("listeningCount");
        dlc = jToken.Value<string>("dlc");
        product = jToken.Value<string>("product");
    }


    public static implicit operator CardsDataSnapshot(CardsData card)
    {
        return new CardsDataSnapshot(card);
    }
}
