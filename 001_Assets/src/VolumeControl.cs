/*
 * Applies saved volumes at Start: overall volume goes straight to AudioListener, while music
 * volume is converted to decibels for the mixer's Music parameter.
 */
using UnityEngine;
using UnityEngine.Audio;

public class VolumeControl : MonoBehaviour {
	public AudioMixer musicMixer;

	public void setVolumeFromPrefs()
    {
		float tempVolume = LinearToDecibel(PlayerSettings.GetMusicVolume());
		AudioListener.volume = PlayerSettings.GetVolume();
		musicMixer.SetFloat("Music", tempVolume);
    }

    public static float LinearToDecibel(float linear)
    {
        // Zero maps to -144 dB because Log10(0) is negative infinity; for example, 1 gives 20 dB
        // and 0.1 gives -40 dB.
        if (linear != 0)
        {
            return 60f * Mathf.Log10(linear) + 20f;
        }
        else
        {
            return -144.0f;
        }
    }

    public static float DecibelToLinear(float dB)
    {
        // Inverse of LinearToDecibel: 20 dB gives 1.
        float linear = Mathf.Pow(10.0f, (dB - 20.0f) / 60f);

        return linear;
    }

    // Use this for initialization
    void Start () {
		setVolumeFromPrefs ();
	}
}
