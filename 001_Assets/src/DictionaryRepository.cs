/*
 * Fetches dictionary data from the server, decodes it from JSON and passes it to a delegate the
 * caller supplies. GetData maps the DataType to a URL and to a JsonUtility decoder, then sends an
 * asynchronous GET through Statistics.
 */
using System;
using UnityEngine;

public class DictionaryRepository : MonoBehaviour
{
    public static DictionaryRepository dictionaryRepository;
    private const string DICTIONARY_VERSION_URL = "/game/course/dictionary/version";
    private const string DICTIONARY_URL = "/game/course/dictionary/all";
    
    public delegate void UseDataDelegate(object data);
    public delegate object ConvertDataDelegate(string json);
	
    public void GetData (DataType type, UseDataDelegate useData)
    {
	    // The decoder is chosen inside the callback, but for an unknown type GetUrlByDataType has
	    // already thrown before any request is sent.
	    Statistics.statistics.AsyncCall(new Statistics.ApiCall(GetUrlByDataType(type), Statistics.HttpMethod.GET, false, s => {
		    useData(Decode(type)(s));
	    }));
    }

    private void Awake()
    {
        if (dictionaryRepository == null)
        {
            dictionaryRepository = this;
        }
        else if (dictionaryRepository != this)
        {
            // When PreloaderContent.outOfAccount is true, a newer copy takes over the static
            // reference and the older one is left alive.
            if (PreloaderContent.outOfAccount == false)
                Destroy(gameObject);
            else
                dictionaryRepository = this;
        }
    }
    
    private static string GetUrlByDataType(DataType type)
    {
        switch (type)
        {
            case DataType.DictionaryVersion:
                return Statistics.statistics.BASE_URL + DICTIONARY_VERSION_URL;
            case DataType.Dictionary:
                return Statistics.statistics.BASE_URL + DICTIONARY_URL;
            default:
                throw new Exception("Unknown data type");
        }
    }
    
    /// <summary>
    /// Returns a method group, so useData receives a MongoDbData or a DictionaryData typed as
    /// object.
    /// </summary>
    private static ConvertDataDelegate Decode(DataType type)
    {
        switch (type)
        {
            case DataType.DictionaryVersion:
                return JsonUtility.FromJson<MongoDbData>;
            case DataType.Dictionary:
                return JsonUtility.FromJson<DictionaryData>;
            default:
                throw new Exception("Unknown data type");
        }
    }
}

public enum DataType
{
    DictionaryVersion,
    Dictionary
}
