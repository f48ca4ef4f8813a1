/*
 * Each sound button in the custom sound list receives its clip, audio source and icon through
 * SetData. A press toggles playback of that clip and reports the shown sprite to CustomSoundView.
 * Every frame, the button is disabled and its source stopped while the view's main source is
 * playing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class CustomSoundGUI : DataBinded
    {
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private AudioClip clip;
        [SerializeField]
        private Button button;

        /// <summary>
        /// The base class always gets the data; the fields change only when the object is a
        /// CustomSoundData, otherwise they keep their previous values.
        /// </summary>
        public override void SetData(object data)
        {
            CustomSoundData customSoundData = data as CustomSoundData;
            base.SetData(data);
            if (customSoundData != null)
            {
                clip = customSoundData.clip;
                audioSource = customSoundData.audioSource;
                button.image.sprite = customSoundData.sprite;
            }
        }

        /// <summary>
        /// Clips are matched by name, so a second press while the same clip plays stops it and
        /// clears the view's sprite. Any other state loads this button's clip and plays it.
        /// </summary>
        public void PlayOrStopAudioSource()
        {
            if (audioSource.clip != null && audioSource.clip.name == clip.name && audioSource.isPlaying)
            {
                audioSource.Stop();
                CustomSoundView.Instance.ChangeButtonSprite(null);
                return;
            }
            audioSource.clip = clip;
            audioSource.Play();
            CustomSoundView.Instance.ChangeButtonSprite(button.image.sprite);
        }

        /// <summary>
        /// The button is re-enabled only on the first frame after the main source stops, not on
        /// every frame.
        /// </summary>
        private void Update()
        {
            if (CustomSoundView.Instance.MainSourcePlaying)
            {
                audioSource.Stop();
                button.interactable = false;
            }
            else if (!button.interactable)
            {
                button.interactable = true;
            }
        }

        public class CustomSoundData
        {
            internal AudioSource audioSource;
            internal AudioClip clip;
            internal Sprite sprite;
        }
    }
}
