/*
 * Plays clips by index on the GameObject's AudioSource, which Awake sets to loop. PlayClipOnce
 * stops the loop after one clip length.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class PlaySoundFromAnimation : MonoBehaviour
{
    public AudioClip[] clips;

    AudioSource source;

    void Start() {
    }

    void Update() {
    }

    public void PlayClip(int index) {
        source.clip = clips[index];
        source.Play();
    }

    public void PlayClipOnce(int index) {
        source.clip = clips[index];
        source.Play();
        // Invoke uses scaled time, so the stop is delayed by pauses and time-scale changes.
        Invoke(nameof(StopClip), clips[index].length);
    }

    public void StopClip() {
        source.Stop();
        source.clip = null;
    }

    public void PlayFirstClip()
    {
        PlayClip(0);
    }
    
    public void PlayFirstClipOnce()
    {
        PlayClipOnce(0);
    }
    
    void Awake() {
        source = GetComponent<AudioSource>();
        source.loop = true;
    }
}
