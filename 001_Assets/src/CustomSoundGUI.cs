/*
 * A list-item button that plays or stops one clip on a shared AudioSource. It also reports the
 * active sprite to CustomSoundView. SetData fills the clip, source and sprite. Update stops
 * playback and disables the button while the view's main source is playing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomSoundGUI : DataBinded
{
    [SerializeField] private AudioSource audioSource;

    [SerializeField] private AudioClip clip;

    [SerializeField] private Button button;

    public override void SetData(object data)
    {
        // Data of another type leaves these fields unchanged, but the base class still receives
        // it.
        var data1 = data as CustomSoundData;

        base.SetData(data);
        
        if (data1 != null)
        {
            clip = data1.clip;
            audioSource = data1.audioSource;

            button.image.sprite = data1.sprite;
        }
    }
    
    public class CustomSoundData
    {
        internal AudioSource audioSource;
        internal AudioClip clip;
        internal Sprite sprite;
    }

    public void PlayOrStopAudioSource()
    {
        if (audioSource.clip != null)
        {
            // Clips are matched by name. A same-named clip that is playing gets stopped; anything
            // else is replaced with this clip and played.
            if (audioSource.clip.name == clip.name && audioSource.isPlaying)
            {
                audioSource.Stop();

                // A null sprite tells the view that nothing is playing.
                CustomSoundView.Instance.ChangeButtonSprite(null);
            }
            else
            {
                audioSource.clip = clip;
                audioSource.Play();
                
                CustomSoundView.Instance.ChangeButtonSprite(button.image.sprite);
            }

        }
        else
        {
            audioSource.clip = clip;
            audioSource.Play();
            
            CustomSoundView.Instance.ChangeButtonSprite(button.image.sprite);
        }
    }

    private void Update()
    {
        if (CustomSoundView.Instance.MainSourcePlaying)
        {
            // Repeats every frame while the main source plays, so this clip cannot run alongside
            // it.
            audioSource.Stop();
            button.interactable = false;
        }
        else if(!button.interactable)
        {
            button.interactable = true;
        }
    }
}
