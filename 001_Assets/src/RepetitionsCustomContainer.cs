/*
 * Keeps a repetition count for each element, keyed by element ID, and stores it as one extra JSON
 * string in the settings file that SettingsController writes. SavableObject serializes the inner
 * Container struct. ParseSavableObject restores it from the strings SettingsController collected
 * after the main settings. The public methods pass straight through to the container.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class RepetitionsCustomContainer : OnlyHddSavable
{
    /// <summary>
    /// The name field holds OBJECT_NAME so that the serialized text contains this marker, which
    /// ParseSavableObject searches for. JsonRequired makes Newtonsoft serialize these private
    /// fields and fail when one of them is missing.
    /// </summary>
    [Serializable]
    public struct Container
    {
        [JsonRequired] private List<CustomRepetitions> elementsRepetitions;
        [JsonRequired] private string name;

        public static Container GetDefault
        {
            get
            {
                return new Container
                {
                    name = OBJECT_NAME,
                    elementsRepetitions = new List<CustomRepetitions>()
                };
            }
        }

        /// <summary>
        /// Lookups are linear searches by ElementID; a miss returns false with value 0.
        /// </summary>
        public bool TryGetValue(string elementID, out int value)
        {
            value = 0;
            var index = elementsRepetitions.FindIndex(element => element.ElementID == elementID);
            if(index < 0)
            {
                return false;
            }

            value = elementsRepetitions[index].Repetitions;
            return true;
        }

        public void AddOrChange(string elementID, int value)
        {
            AddOrChange(new CustomRepetitions(elementID, value));
        }

        /// <summary>
        /// Replaces an existing entry with the same ElementID instead of adding a second one, so
        /// IDs stay unique as long as entries only come in through here.
        /// </summary>
        public void AddOrChange(CustomRepetitions data)
        {
            var index = elementsRepetitions.FindIndex(element => element.ElementID == data.ElementID);
            if(index < 0)
            {
                elementsRepetitions.Add(data);
                return;
            }
            elementsRepetitions[index] = data;
        }

        public bool TryGetData(string elementID, out CustomRepetitions pair)
        {
            pair = default(CustomRepetitions);
            var repetitions = elementsRepetitions.FindIndex(element => element.ElementID == elementID);
            if (repetitions < 0)
            {
                return false;
            }

            pair = elementsRepetitions[repetitions];
            return true;
        }
    }

    /// <summary>
    /// Container is a struct, but its list is a reference, so copies of data share the same
    /// entries.
    /// </summary>
    private Container data;
    private const string OBJECT_NAME = "RepetitionsCustomContainer";

    public override string SavableObject
    {
        get
        {
            return JsonConvert.SerializeObject(data);
        }
    }

    public override void ParseSavableObject()
    {
        try
        {
            // Picks the first parsed string that contains the marker. When none is found, or
            // deserialization throws (a missing required field included), the empty default is
            // used.
            var index = SettingsController.Instance.OnlyHddObjectsAfterParse.FindIndex(str => str.Contains(OBJECT_NAME));
            data = index > -1 ? JsonConvert.DeserializeObject<Container>(SettingsController.Instance.OnlyHddObjectsAfterParse[index]) : Container.GetDefault;
        }
        catch (Exception)
        {
            data = Container.GetDefault;
        }
    }

    public void AddOrChange(string elementID, int repetitions)
    {
        data.AddOrChange(elementID, repetitions);
    }

    public void AddOrChange(CustomRepetitions data)
    {
        this.data.AddOrChange(data);
    }

    public bool TryGetValue(string elementID, out int value)
    {
        return data.TryGetValue(elementID, out value);
    }

    public bool TryGetData(string elementID, out CustomRepetitions result)
    {
        return data.TryGetData(elementID, out result);
    }
}
