/*
 * Extends the scale step with music. Prepare sets the local AudioSource to loop the music clip.
 * Perform starts the music, shows flyingNotes if set, and runs two coroutines that pulse the size
 * and rock the rotation once per ticTime until playTime has passed. Stop silences the music and
 * hides the notes before the base Stop.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof (AudioSource))]
public class HelpElementPlayMusic : HelpElementScale
{
    public GameObject flyingNotes;
   
    public AudioClip music;
    protected AudioSource musicSource;

    public float maxRotation;
    public float ticTime;

    protected override void Prepare()
    {
        base.Prepare();
        musicSource = GetComponent<AudioSource>();
        musicSource.clip = music;
        musicSource.loop = true;
        musicSource.playOnAwake = false;
    }

    protected override void Perform()
    {
        base.Perform();
        musicSource.Play();

        StartCoroutine(TicScale());
        StartCoroutine(TicRotate());

        if (flyingNotes != null)
        {
            flyingNotes.SetActive(true);
        }

    }

    public override void Stop()
    {
        musicSource.Stop();

        if (flyingNotes != null)
        {
            flyingNotes.SetActive(false);
        }

        base.Stop();
    }

    IEnumerator TicScale()
    {
        // Each cycle grows from initial to initial*scaleFactor over its first half and shrinks
        // back over its second. With ticTime 1, scaleFactor 1.2 and initial (100,100), the size is
        // (110,110) at 0.25 s. playTime is checked only between cycles.
        float halfPeriod = ticTime / 2;

        while (Time.time < startTime + playTime)
        {
            float timeSinceTicStart = 0;

            yield return new CustomWaitForBoolean(
                () => timeSinceTicStart < ticTime, null,
                () =>
                {
                    timeSinceTicStart += Time.deltaTime;

                    rect.sizeDelta = timeSinceTicStart < halfPeriod
                        ? Vector2.Lerp(initial, initial *scaleFactor, timeSinceTicStart / halfPeriod)
                        : Vector2.Lerp(initial *scaleFactor, initial, (timeSinceTicStart - halfPeriod) / halfPeriod);
                }
            );
        }

        // Stop also halts the other coroutine; the isPlaying check skips Stop if the step was
        // already stopped.
        if (isPlaying)
        {
            Stop();
        }

    }

    IEnumerator TicRotate()
    {
        // The rotation goes from 0 to maxRotation in the first quarter, reaches -maxRotation by
        // the end of the third, and returns to 0 in the last. With maxRotation 10 and ticTime 1,
        // the angle is 5° at 0.125 s and 0° at 0.5 s.
        float quoterPeriod = ticTime / 4;

        while (Time.time < startTime + playTime)
        {
            float timeSinceTicStart = 0;

            yield return new CustomWaitForBoolean(
                () => timeSinceTicStart < ticTime, null,
                () =>
                {
                    timeSinceTicStart += Time.deltaTime;

                    if (timeSinceTicStart < quoterPeriod)
                    {
                        float newAngle = Mathf.Lerp(0, maxRotation, timeSinceTicStart / quoterPeriod);
                        rect.rotation = Quaternion.Euler(0, 0, newAngle);
                    }
                    else
                    {
                        if (timeSinceTicStart < quoterPeriod*3)
                        {
                            float newAngle = Mathf.Lerp(maxRotation, -1*maxRotation, (timeSinceTicStart - quoterPeriod)/(quoterPeriod*2));
                            rect.rotation  = Quaternion.Euler(0, 0, newAngle);
                        }
                        else
                        {
                             float newAngle = Mathf.Lerp(-1*maxRotation, 0, (timeSinceTicStart - 3*quoterPeriod)/quoterPeriod);
                            rect.rotation  = Quaternion.Euler(0, 0, newAngle);
                        }
                    }

                }
            );
        }

        if (isPlaying)
        {
            Stop();
        }
    }
}
