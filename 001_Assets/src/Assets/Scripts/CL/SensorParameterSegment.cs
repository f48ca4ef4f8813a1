/*
 * Base class for one parameter row. Subclasses fill the shared fields in Init. TryCreateParameter
 * returns true with a parameter only when the row holds a change to send.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class SensorParameterSegment : MonoBehaviour
    {
        [SerializeField] protected TMP_Text label;
        [SerializeField] protected TMP_Text currentValueText;

        protected string id;
        protected GarvoTro.SDKSensor sensor;
        protected bool isPhysicalChannel;
        protected string channelLabel;
        
        protected const string CHANNEL_LABEL = "newcl_label_1528";
        
        public abstract (bool, GarvoTro.SDKParams.InfoParameter) TryCreateParameter();
    }
}
