/*
 * Configures a linked StrikingCloud from a string holding only its strike period, parsed with
 * invariant culture; "2.5" gives 2.5 seconds.
 */
using System.Globalization;
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class StrikingCloudAdapter : MonoBehaviour, IConfigurable
    {
        [SerializeField]
        protected StrikingCloud _cloud;

        public virtual void Configure(string config)
        {
            _cloud.period = float.Parse(config, CultureInfo.InvariantCulture);
        }

        public virtual void Reset() { }
    }
}
