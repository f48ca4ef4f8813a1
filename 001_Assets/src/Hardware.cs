/*
 * A flat serializable description of a device: model, name, type, operating system, processor,
 * memory and graphics details. Every field is a string, numeric ones included, so all values
 * travel as text. LoginRequest carries one of these in its hardware field.
 */
using System;
using UnityEngine;

[Serializable]
public class Hardware
{
    /// <summary>
    /// The one field that identifies the device itself rather than describing a component.
    /// </summary>
    [SerializeField]
    internal string id;
    
    [SerializeField]
    internal string deviceModel;

    [SerializeField]
    internal string deviceName;

    [SerializeField]
    internal string deviceType;

    [SerializeField]
    internal string operatingSystem;

    [SerializeField]
    internal string processorCount;

    [SerializeField]
    internal string processorFrequency;

    [SerializeField]
    internal string processorType;

    [SerializeField]
    internal string systemMemorySize;

    [SerializeField]
    internal string graphicsDeviceID;

    [SerializeField]
    internal string graphicsDeviceName;

    [SerializeField]
    internal string graphicsDeviceType;

    [SerializeField]
    internal string graphicsDeviceVendor;

    [SerializeField]
    internal string graphicsDeviceVendorID;

    [SerializeField]
    internal string graphicsDeviceVersion;

    [SerializeField]
    internal string graphicsMemorySize;

    [SerializeField]
    internal string graphicsMultiThreaded;

    [SerializeField]
    internal string graphicsShaderLevel;

    [SerializeField]
    internal string maxTextureSize;

    [SerializeField]
    internal string npotSupport;
}
