using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// The light lab's bar, with the sound of the lamp.
    /// </summary>
    public class LightPanel : FreeModeBarController
    {
        [SerializeField] private AudioSource lightAudio;

        public void MuteSound(bool state)
        {
            lightAudio.mute = state;
        }
    }
}
