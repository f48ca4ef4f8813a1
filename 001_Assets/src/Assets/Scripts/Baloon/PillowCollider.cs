/*
 * Acts as a soft landing spot. Contact marks the balloon as on a safe place and plays
 * hitSoundName, and losing contact clears that flag.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class PillowCollider : MonoBehaviour
    {
        public string hitSoundName;

         public void OnCollisionEnter()
        {
            AirBaloonController.instance.onSafePlace = true;
            AudioManager.instance.Play(hitSoundName);
        }

         public void OnCollisionExit()
        {
            AirBaloonController.instance.onSafePlace = false;
        }
    }
}
