/*
 * Defines pupil records and their lists of schools and teachers. Both pupil constructors copy the
 * info lists, so a record never shares lists with its source. Equality and hash codes use only the
 * id, while CompletelyEquals also compares the name, the username and both lists. The Label
 * required by IContainLabel is the pupil's name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class PupilInClassData : Assets.Scripts.CL.IContainLabel
{
    [SerializeField]
    [JsonProperty]
    private long id;
    [SerializeField]
    [JsonProperty]
    private string name;
    [SerializeField]
    [JsonProperty]
    private string username;
    [SerializeField]
    [JsonProperty]
    private PupilInfo info;

    [JsonIgnore]
    public long ID => id;

    [JsonIgnore]
    public string Name => name;

    [JsonIgnore]
    public string Username => username;

    [JsonIgnore]
    public PupilInfo Info => info;

    [JsonIgnore]
    public string Label => Name;

    [JsonConstructor]
    public PupilInClassData(long id, string name, string username, PupilInfo info)
    {
        this.id = id;
        this.name = name;
        this.username = username;
        // info must not be null, because the copy constructor reads its lists.
        this.info = new PupilInfo(info);
    }

    public PupilInClassData(PupilInClassData data)
    {
        this.id = data.id;
        this.name = data.name;
        this.username = data.username;
        this.info = new PupilInfo(data.info);
    }

    public void SetNewName(string newName)
    {
        this.name = newName;
    }

    public void SetNewUsername(string newUsername)
    {
        this.username = newUsername;
    }

    /// <summary>
    /// The hash uses only the id, matching Equals, so two records of the same pupil with different
    /// names count as one key in sets and dictionaries.
    /// </summary>
    public override int GetHashCode()
    {
        return this.id.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        var pupil = obj as PupilInClassData;

        // Records with the same id are equal even when their names or usernames differ.
        return pupil != null && id == pupil.id;
    }

    public bool CompletelyEquals(PupilInClassData inputData)
    {
        // inputData must not be null.
        return id == inputData.id
            && name == inputData.name
            && username == inputData.username
            && info.CompletelyEquals(inputData.info);
    }
}

[System.Serializable]
public class PupilInfo
{
    [SerializeField]
    [JsonProperty]
    private List<string> schools;
    [SerializeField]
    [JsonProperty]
    private List<string> teachers;

    public List<string> Schools => schools;
    public List<string> Teachers => teachers;


    [JsonConstructor]
    public PupilInfo(List<string> schools, List<string> teachers)
    {
        // Both lists are copied and must not be null.
        this.schools = new List<string>(schools);
        this.teachers = new List<string>(teachers);
    }

    public PupilInfo(PupilInfo info)
    {
        this.schools = new List<string>(info.schools);
        this.teachers = new List<string>(info.teachers);
    }

    public bool CompletelyEquals(PupilInfo inputData)
    {
        // The counts must match and each entry must appear in the other list, so order is ignored;
        // with duplicates, ["a","a","b"] and ["a","b","b"] still count as equal.
        return schools.Count == inputData.schools.Count
            && teachers.Count == inputData.teachers.Count
            && schools.All(school => inputData.schools.Contains(school))
            && teachers.All(teacher => inputData.teachers.Contains(teacher));
    }
}
