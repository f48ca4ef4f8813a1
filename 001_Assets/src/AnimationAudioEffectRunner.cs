/*
 * Plays one-shot or looping clips on the required AudioSource and forwards string ids to
 * SpeechCashe.speechCashe.Play, so they can be called, for example, from animation events.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AnimationAudioEffectRunner : MonoBehaviour
{
    private AudioSource audioSource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }
    
    public void PlaySound(AudioClip clip)
    {
        audioSource.clip = clip;
        audioSource.loop = false;
        audioSource.Play();
    }
    
    public void Play(string id)
    {
        SpeechCashe.speechCashe.Play(id);
    }
    
    public void PlaySoundLoop(AudioClip clip)
    {
        // A looping clip with the same name is left playing, so repeated calls do not restart it
        // from the beginning.
        if (audioSource.clip != null && audioSource.clip.name == clip.name && audioSource.loop)
        {
            return;
        }
        
        audioSource.clip = clip;
        audioSource.loop = true;
        audioSource.Play();
    }
    
    public void PlayLoop(string id)
    {
        SpeechCashe.speechCashe.Play(id);
    }
    
    public void StopPlay()
    {
        audioSource.Stop();
        // Clearing the clip lets the next PlaySoundLoop start again, even with the same clip.
        audioSource.clip = null;
        audioSource.loop = false;
    }
}
