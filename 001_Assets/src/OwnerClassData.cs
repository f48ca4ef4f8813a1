/*
 * A class record extended with school and teacher strings. Unity and Newtonsoft serialize it
 * through the private fields, and the public accessors are left out of the JSON.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[System.Serializable]
public class OwnerClassData : ClassRecordData
{
    [SerializeField]
    [JsonProperty]
    private string school;
    [SerializeField]
    [JsonProperty]
    private string teacher;

    [JsonIgnore]
    public string School => school;
    [JsonIgnore]
    public string Teacher => teacher;

    public OwnerClassData(long id, string name, ClassProperties properties, string school, string teacher) : base(id, name, properties)
    {
        this.school = school;
        this.teacher = teacher;
    }
}
