/*
 * Collects Unity SystemInfo device values, each turned into a string capped at 50 characters, in
 * two shapes: a Hashtable encoded to JSON through MiniJSON, and a Hardware object.
 * SystemInfoSignedJson splices that JSON between hand-written fragments, using the device unique
 * identifier as username and an empty password. The Hashtable and the Hardware property read the
 * same twenty properties under the same names, so a field added to one shape needs adding to the
 * other.
 */
using System.Collections;
using UnityEngine;

public class SerializeSystemInfo
{
    static string jsonPrefix1 = "{\"username\": \"";
    static string jsonPrefix2 = "\",\"password\": \"\", \"hardware\":";
    static string jsonPostfix = "}";

    public static string SystemInfoSignedJson()
    {
        // The hardware JSON is inserted without quotes because MiniJSON emits a whole object. The
        // username id skips checkStringLength, so it can be longer than the id inside the hardware
        // object when it exceeds 50 characters.
        return jsonPrefix1 + GetId() + jsonPrefix2 + SystemInfoJson() + jsonPostfix;
    }

    // NOTE. any changes have to be made in SystemInfoHashtable()
    public static string SystemInfoJson()
    {
        // Key order in the output follows Hashtable enumeration, which does not keep insertion
        // order.
        return MiniJSON.JsonEncode(SystemInfoHashtable());
    }

    public static Hashtable SystemInfoHashtable()
    {
        Hashtable jsonMessage = new Hashtable();
        // Hashtable.Add throws on a duplicate key, so each name may appear only once. Every value
        // is a string, even counts and sizes, e.g. a processorCount of 8 becomes "8".
        jsonMessage.Add("id", checkStringLength(SystemInfo.deviceUniqueIdentifier.ToString()));
        jsonMessage.Add("deviceModel", checkStringLength(SystemInfo.deviceModel.ToString()));
        jsonMessage.Add("deviceName", checkStringLength(SystemInfo.deviceName.ToString()));
        jsonMessage.Add("deviceType", checkStringLength(SystemInfo.deviceType.ToString()));
        jsonMessage.Add("operatingSystem", checkStringLength(SystemInfo.operatingSystem.ToString()));
        jsonMessage.Add("processorCount", checkStringLength(SystemInfo.processorCount.ToString()));
        jsonMessage.Add("processorFrequency", checkStringLength(SystemInfo.processorFrequency.ToString()));
        jsonMessage.Add("processorType", checkStringLength(SystemInfo.processorType.ToString()));
        jsonMessage.Add("systemMemorySize", checkStringLength(SystemInfo.systemMemorySize.ToString()));
        jsonMessage.Add("graphicsDeviceID", checkStringLength(SystemInfo.graphicsDeviceID.ToString()));
        jsonMessage.Add("graphicsDeviceName", checkStringLength(SystemInfo.graphicsDeviceName.ToString()));
        jsonMessage.Add("graphicsDeviceType", checkStringLength(SystemInfo.graphicsDeviceType.ToString()));
        jsonMessage.Add("graphicsDeviceVendor", checkStringLength(SystemInfo.graphicsDeviceVendor.ToString()));
        jsonMessage.Add("graphicsDeviceVendorID", checkStringLength(SystemInfo.graphicsDeviceVendorID.ToString()));
        jsonMessage.Add("graphicsDeviceVersion", checkStringLength(SystemInfo.graphicsDeviceVersion.ToString()));
        jsonMessage.Add("graphicsMemorySize", checkStringLength(SystemInfo.graphicsMemorySize.ToString()));
        jsonMessage.Add("graphicsMultiThreaded", checkStringLength(SystemInfo.graphicsMultiThreaded.ToString()));
        jsonMessage.Add("graphicsShaderLevel", checkStringLength(SystemInfo.graphicsShaderLevel.ToString()));
        jsonMessage.Add("maxTextureSize", checkStringLength(SystemInfo.maxTextureSize.ToString()));
        jsonMessage.Add("npotSupport", checkStringLength(SystemInfo.npotSupport.ToString()));
        return jsonMessage;
    }

    /// <summary>
    /// Builds a new Hardware object from live SystemInfo values on every get, with the same capping
    /// as SystemInfoHashtable.
    /// </summary>
    public static Hardware SystemHardware
    {
        get
        {
            return new Hardware()
            {
                id = checkStringLength(SystemInfo.deviceUniqueIdentifier.ToString()),
                deviceModel = checkStringLength(SystemInfo.deviceModel.ToString()),
                deviceName = checkStringLength(SystemInfo.deviceName.ToString()),
                deviceType = checkStringLength(SystemInfo.deviceType.ToString()),
                operatingSystem = checkStringLength(SystemInfo.operatingSystem.ToString()),
                processorCount = checkStringLength(SystemInfo.processorCount.ToString()),
                processorFrequency = checkStringLength(SystemInfo.processorFrequency.ToString()),
                processorType = checkStringLength(SystemInfo.processorType.ToString()),
                systemMemorySize = checkStringLength(SystemInfo.systemMemorySize.ToString()),
                graphicsDeviceID = checkStringLength(SystemInfo.graphicsDeviceID.ToString()),
                graphicsDeviceName = checkStringLength(SystemInfo.graphicsDeviceName.ToString()),
                graphicsDeviceType = checkStringLength(SystemInfo.graphicsDeviceType.ToString()),
                graphicsDeviceVendor = checkStringLength(SystemInfo.graphicsDeviceVendor.ToString()),
                graphicsDeviceVendorID = checkStringLength(SystemInfo.graphicsDeviceVendorID.ToString()),
                graphicsDeviceVersion = checkStringLength(SystemInfo.graphicsDeviceVersion.ToString()),
                graphicsMemorySize = checkStringLength(SystemInfo.graphicsMemorySize.ToString()),
                graphicsMultiThreaded = checkStringLength(SystemInfo.graphicsMultiThreaded.ToString()),
                graphicsShaderLevel = checkStringLength(SystemInfo.graphicsShaderLevel.ToString()),
                maxTextureSize = checkStringLength(SystemInfo.maxTextureSize.ToString()),
                npotSupport = checkStringLength(SystemInfo.npotSupport.ToString()),
            };
        }
    }

    /// <summary>
    /// Maps null to "unknown", keeps strings of up to 50 characters and cuts longer ones to their
    /// first 50. A 60-character name loses its last 10 characters.
    /// </summary>
    public static string checkStringLength(string val)
    {
        if (val == null)
            return "unknown";
        if (val.Length <= 50)
            return val;
        return val.Substring(0, 50);
    }

    /// <summary>
    /// Returns the full device identifier, without the 50-character cap.
    /// </summary>
    public static string GetId()
    {
        return SystemInfo.deviceUniqueIdentifier.ToString();
    }
        
}
