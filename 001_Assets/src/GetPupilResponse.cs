/*
 * Response type that wraps one PupilInClassData in its data field.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class GetPupilResponse: BaseResponse
{
    [SerializeField]
    [JsonProperty]
    internal PupilInClassData data;
}
