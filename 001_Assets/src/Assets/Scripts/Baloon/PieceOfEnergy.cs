/*
 * Acts as an energy pickup: when a balloon body part touches it, the controller runs its test with
 * this object.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class PieceOfEnergy : MonoBehaviour
    {
        public void OnTriggerEnter(Collider other)
        {
            if (AirBaloonController.instance.BODY_TAGS.Any(other.CompareTag))
                AirBaloonController.instance.RunTest(gameObject);
        }
    }
}
