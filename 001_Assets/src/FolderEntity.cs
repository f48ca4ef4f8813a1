/*
 * Holds one folder: a fixed ID and type, a name, a logo ID and a list of data IDs, plus a
 * serializable snapshot type that nests folders into a tree for JSON storage. Two entities are
 * equal when their ToString text, built from ID, Name and Type, matches, and the hash uses ID
 * alone.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class FolderEntity
{
    private readonly string id;

    private string name;

    private string logoID;

    private readonly FolderTypes type;

    /// <summary>
    /// Replaced by a copy in the constructor when data is given, so the caller's sequence is not
    /// shared.
    /// </summary>
    private readonly List<string> data = new List<string>();

    public bool HasData => data.Count > 0;

    public string Name => name;

    /// <summary>
    /// Only Developers folders are read-only; FolderUI hides their delete button.
    /// </summary>
    public bool IsReadOnly => type == FolderTypes.Developers;

    public string ID => id;
    public string LogoID => logoID;

    public FolderTypes Type => type;

    public IReadOnlyList<string> Data => data;

    public FolderEntity(string id, string name, FolderTypes type, 
        string logoID = "", IEnumerable<string> data = null)
    {
        this.id = id;
        this.logoID = logoID;
        this.name = name;
        this.type = type;
        
        if(data != null)
        {
            this.data = new List<string>(data);
        }
    }

    /// <summary>
    /// Duplicates are kept, and RemoveData later drops only the first match.
    /// </summary>
    public void AddData(params string[] data)
    {
        this.data.AddRange(data);
    }

    public void RemoveData(string data)
    {
        this.data.Remove(data);
    }

    public void ChangeLogo(string image)
    {
        this.logoID = image;
    }

    public override string ToString()
    {
        return string.Format("ID:{0};Name:{1};Type:{2}", ID, Name, Type);
    }

    public override int GetHashCode()
    {
        return ID.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        // Any object whose text reads the same, e.g. "ID:a;Name:b;Type:Custom", counts as equal.
        return this.ToString() == obj.ToString();
    }
}

/// <summary>
/// Сериализованный набор для инициализации структура папок. Нужен для кеширования данных (при смене языка).
/// </summary>
[Serializable]
public class FolderNodeSnapshot
{
    [JsonProperty("Folder")]
    private readonly FolderEntity folder;

    [JsonProperty("Children")]
    private readonly List<FolderNodeSnapshot> children;

    [JsonIgnore]
    public FolderEntity Folder => folder;

    [JsonIgnore]
    public IEnumerable<FolderNodeSnapshot> Children => children;

    /// <summary>
    /// Used by JSON deserialization; it chains to the single-entity constructor so children starts
    /// empty before the read items are appended.
    /// </summary>
    [JsonConstructor]
    public FolderNodeSnapshot(FolderEntity entity, IEnumerable<FolderNodeSnapshot> children) 
        : this(entity)
    {
        this.children.AddRange(children);
    }

    public FolderNodeSnapshot(string ID, string name, FolderTypes type) 
        : this(new FolderEntity(ID, name, type))
    {
        
    }

    public FolderNodeSnapshot(FolderEntity entity)
    {
        folder = entity;
        children = new List<FolderNodeSnapshot>();
    }

    public void AddChild(FolderNodeSnapshot child)
    {
        // Null children are ignored rather than stored.
        if(child == null)
        {
            return;
        }

        children.Add(child);
    }

}
