/*
 * Response type that carries a list of OwnerClassData in its data field.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ClassesResponse : BaseResponse
{
    [SerializeField]
    [JsonProperty]
    internal List<OwnerClassData> data;
}
