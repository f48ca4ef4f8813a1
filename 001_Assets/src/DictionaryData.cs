/*
 * Versioned list of dictionary elements. GetDescriptors builds a new id-keyed AudioDescriptors
 * from it on every call.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class DictionaryData
{
    public int version;
    public List<DictionaryElementData> expressions;

    public AudioDescriptors GetDescriptors()
    {
        return new AudioDescriptors(expressions);
    }
}
