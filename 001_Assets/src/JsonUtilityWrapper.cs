/*
 * Lets Unity's JsonUtility, which needs an object at the root, read and write top-level JSON
 * arrays by wrapping them in an objectsList field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JsonUtilityWrapper
{
    [Serializable]
    private class Wrapper<T>
    {
        public List<T> objectsList;
    }

    public static List<T> GetJsonList<T>(string json)
    {
        string job = json;
        // Example: "[1,2]" becomes { "objectsList": [1,2]}. Text that already contains the field
        // name anywhere is parsed unchanged.
        if (!job.Contains("objectsList"))
        {
            job = "{ \"objectsList\": " + json + "}"; 
        }
        return JsonUtility.FromJson<Wrapper<T>>(job).objectsList;
    }

    public static string ToJson<T>(List<T> objectsList)
    {
        return JsonUtility.ToJson(new Wrapper<T> { objectsList = objectsList });
    }
}
