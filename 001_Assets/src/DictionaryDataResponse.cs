/*
 * Pairs a dictionary's raw JSON text with its parsed DictionaryData, so both travel together.
 */
using Newtonsoft.Json;

public class DictionaryDataResponse
{
    public string jsonDictionary;
    public DictionaryData dictionaryData;

    public DictionaryDataResponse(string jsonDictionary, DictionaryData dictionaryData)
    {
        this.jsonDictionary = jsonDictionary;
        this.dictionaryData = dictionaryData;
    }
}
