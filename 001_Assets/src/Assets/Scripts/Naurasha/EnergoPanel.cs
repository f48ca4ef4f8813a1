using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// The electricity lab's bar, with the hum of the current.
    /// </summary>
    public class EnergoPanel : FreeModeBarController
    {
        [SerializeField] private AudioSource electroAudio;

        public void MuteElectroAudio(bool state)
        {
            electroAudio.mute = state;
        }
    }
}
