/*
 * Removes listed components at startup unless one of their conditions matches the current
 * VersionController settings.
 */
using UnityEngine;

public class EnableByCondition : MonoBehaviour {

    [SerializeField]
    ScriptWithConditions[] items;

    [System.Serializable]
    public class ScriptWithConditions
    {
        public MonoBehaviour script;
        public Condition[] conditions;
    }

    [System.Serializable]
    public class Condition
    {
        public Version version;
        public Platform platform;
        public Build build;
        public Sync sync;
        public SensorStateName sensorStateName;
    }

    void Awake()
    {
        // A script is destroyed only when no condition matches. An empty conditions array leaves
        // isDelete false, so the script is kept.
        foreach (var item in items)
        {
            bool isDelete = false;
            foreach (var el in item.conditions)
            {
                // One matching condition is enough to keep the script, so the loop stops there.
                if (IsSameCondition(el))
                {
                    isDelete = false;
                    break;
                }
                else
                    isDelete = true;
            }
            if (isDelete)
                Destroy(item.script);
        }
    }

    /// <summary>
    /// Version, platform, build and sync each match either their All value or the current setting,
    /// and all five fields must match.
    /// </summary>
    public bool IsSameCondition(Condition condition)
    {
        bool isSameVersion = condition.version == Version.All || condition.version == VersionController.Instance.Version;
        bool isSamePlatform = condition.platform == Platform.All || condition.platform == VersionController.Instance.Platform;
        bool isSameBuild = condition.build == Build.All || condition.build == VersionController.Instance.Build;
        bool isSameSync = condition.sync == Sync.All || condition.sync == VersionController.Instance.Sync;
        // Sensor state has no All wildcard, so it must match exactly.
        bool isSameSensors = condition.sensorStateName == VersionController.Instance.BaseSensorState;
        return isSameVersion && isSamePlatform && isSameBuild && isSameSync && isSameSensors;
    }


}
