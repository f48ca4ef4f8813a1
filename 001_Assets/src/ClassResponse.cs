/*
 * Response type that wraps a single OwnerClassData in its data field.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class ClassResponse : BaseResponse
{
    [SerializeField]
    [JsonProperty]
    internal OwnerClassData data;
}
