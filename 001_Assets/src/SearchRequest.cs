/*
 * Serializable wrapper holding one search string in a serialized field.
 */
using UnityEngine;

[System.Serializable]
public class SearchRequest
{
    [SerializeField] internal string value;

    public SearchRequest(string value) {
        this.value = value;
    }
}
