using UnityEngine;

/// <summary>
/// Shows its object only in the builds it is made for: each setting matches the running build or
/// is its All value (SensorStateName.Any for the sensor state).
/// </summary>
public class VersionObject : MonoBehaviour
{
    [SerializeField] protected Version version = Version.All;
    [SerializeField] protected Platform platform = Platform.All;
    [SerializeField] protected Build build = Build.All;
    [SerializeField] protected Sync sync = Sync.All;
    [SerializeField] protected SensorStateName sensorState = SensorStateName.Any;

    public Build Build => build;

    protected virtual void Awake()
    {
        SetActiveBasedOnVersion();
    }

    public virtual bool IsSameVersion(Version _version, Platform _platform, Build _build, Sync _sync, SensorStateName sensor)
    {
        return (version == Version.All || version == _version)
               && (platform == Platform.All || platform == _platform)
               && (build == Build.All || build == _build)
               && (sync == Sync.All || sync == _sync)
               && (sensorState == SensorStateName.Any || sensorState == sensor);
    }

    protected void SetActiveBasedOnVersion()
    {
        var controller = VersionController.Instance;
        SetActive(IsSameVersion(controller.Version, controller.Platform, controller.Build, controller.Sync, controller.BaseSensorState));
    }

    protected void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
