/*
 * Marks the balloon as on a safe place while it touches this object, and plays the sound named in
 * hitSoundName on contact.
 */
using UnityEngine;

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
