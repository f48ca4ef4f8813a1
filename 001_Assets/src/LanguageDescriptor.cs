/*
 * Per-language audio state of one dictionary element: its version, a status string, and whether a
 * resource exists.
 */
using UnityEngine.SceneManagement;
using UniRx.Async;
using System;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LanguageDescriptor
{
    /// <summary>
    /// Status strings. AudioDescriptors.GetResourceStatus returns DOES_NOT_EXISTS when no
    /// descriptor is found.
    /// </summary>
    public const string ON_DISK = "on disk";
    public const string IN_REASOURCES = "in resources";
    public const string EXPECTING = "expecting";
    public const string DOES_NOT_EXISTS = "does not exists";
    public const string SPEECH = "speech";
    public int version;
    public string status;
    public bool hasResource;
}
