/*
 * Sets the cloud's strike period from a config string parsed with the invariant culture, so "1.5"
 * reads as 1.5 under any locale.
 */
using System.Globalization;
using UnityEngine;

public class StrikingCloudAdapter : MonoBehaviour, IConfigurable
{
    [SerializeField]
    protected StrikingCloud _cloud;

    public virtual void Configure(string config)
    {
        _cloud.period = float.Parse(config, CultureInfo.InvariantCulture);
    }

    public virtual void Reset()
    {
        
    }
}
