using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct ButtonsContainer
{
    public List<GameObject> buttons;
}

/// <summary>
/// Returns whether a condition holds and gives a message explaining the result.
/// </summary>
public delegate bool FlagDelegate(out string message);

/// <summary>
/// Folder fields used to build a custom root folder for display.
/// </summary>
public struct FolderSnapshot
{
    public string ID;
    public string Name;
    public string LogoID;
    public FolderTypes Type;
    public List<string> Data;
    public string Tag;
}
