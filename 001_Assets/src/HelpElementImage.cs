/*
 * Base for steps that act on a UI Image, whose visibility is image.enabled; the image can be
 * hidden when prepared or when stopped. Alpha changes come in two forms. Coroutines step the alpha
 * by 0.1 each frame, while FadeIn(time) and FadeOut(time) set the alpha only within fadeTime of
 * the start or the end. Prepare replaces the image field with the Image component on this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public abstract class HelpElementImage : HelpElement
{
    public Image image;

    public float fadeTime = 0.2f;

    public bool startHided;

    public bool stopHided;

    public bool isImageVisible
    {
        get { return image.enabled; }
    }

    public void ShowImage()
    {
        image.enabled = true;
    }

    public void HideImage()
    {
        image.enabled = false;
    }

    public override void Stop()
    {
        if (stopHided)
        {
            HideImage();   
        }

        base.Stop();
       
    }

    protected IEnumerator FadeOut()
    {
        float A = 1f;
        
        while (A >= 0)
        {
            Color color = image.color;
            color.a = A;
            image.color = color;
            yield return null;
            A -= 0.1f;
        }
    }

    protected IEnumerator FadeIn()
    {
        float A = 0f;
       
        while (A <= 1f)
        {
            Color color = image.color;
            color.a = A;
            image.color = color;
            yield return null;
            A += 0.1f;
        }
    }

    public override void Reset()
    {
        base.Reset();
    }

    /// <summary>
    /// With startTime 5 and fadeTime 0.2, time 5.1 gives alpha 0.5; outside 5 to 5.2 nothing
    /// changes.
    /// </summary>
    public void FadeIn(float time)
    {
        if (time -startTime <= fadeTime  && time - startTime >= 0)
        {
            Debug.Log("Fade in " + gameObject.name + " at time:" + Time.time);
            FadeTo(Mathf.Lerp(0, 1f, (time -startTime)/fadeTime));
        }
    }

    /// <summary>
    /// Works the same way at the end: a step ending at 8 with fadeTime 0.2 gives alpha 0.5 at time
    /// 7.9.
    /// </summary>
    public void FadeOut(float time)
    {
        if (startTime + playTime -time <= fadeTime && startTime + playTime -time >= 0)
        {
            Debug.Log("Fade out " + gameObject.name + " at time:" + Time.time);
            FadeTo(Mathf.Lerp(0, 1f, (startTime+ playTime -time)/fadeTime));
        }
    }

    public void FadeTo(float A)
    {
        image.color = new Color(image.color.r, image.color.g, image.color.b, A);
    }

    protected override void Prepare()
    {
        image = GetComponent<Image>();
        if (startHided)
        {
            HideImage();
        }
    }
}
