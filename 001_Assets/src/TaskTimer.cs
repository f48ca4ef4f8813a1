/*
 * Slider progress bar for speech and measure steps. StartTimer zeroes it and colours the fill by
 * type. Update advances it every frame and stops when waitOnEnd seconds remain. Stop fills the bar
 * and starts Clear, which runs a real-time wait of waitOnEnd seconds with a callback that sets the
 * slider to 0. The static taskTimer points to the last instance that ran Awake.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class TaskTimer : MonoBehaviour
{
    public static TaskTimer taskTimer;

    private static readonly float waitOnEnd =  0.5f;
    
    public enum Type
    {
        Speech,
        Measure
    }

    private Slider slider;
    
    private float startTime;
    private float playTime;
    
    private Image fill;
    
    private Color speechColor;
    private Color measureColor;

    private bool isPaused = false;
    
    void Awake()
    {
        taskTimer = this;
        
        slider = GetComponent<Slider>();

        var sliderImages = slider.GetComponentsInChildren<Image>();

        // The fill image is found by the child name "Fill"; StartTimer needs it to exist.
        fill = sliderImages.FirstOrDefault(t => t.name == "Fill");
        
        measureColor = new Color32(82, 151, 22, 255);
        speechColor = new Color32(83, 108, 235, 255);
    }

    

    void Update()
    {
        // Times of 0.5 s or less never advance, because playTime must exceed waitOnEnd. Stop sets
        // playTime to 0, so Update idles until the next StartTimer. A paused timer keeps its
        // value.
        if (isPaused || !(playTime > waitOnEnd)) return;
        
        // Example: playTime 3 fills at 1/3 per second and stops at 2.5/3 ≈ 0.83, reached after
        // 2.5 s.
        slider.value += Time.deltaTime / playTime;

        if (slider.value >= (playTime-waitOnEnd) / playTime)
        {
            Stop();
        }
    }

    public void StartTimer(float time, Type type)
    {
        MissionControl.missionControl.ChangeSkipSpeedUpButtonSprite(true);
        fill.color = GetTypeColor(type);
        startTime = Time.time;
        playTime = time;
        slider.value = 0;

        UnPauseTimer();
    }

    public void PauseTimer()
    {
        isPaused = true;
    }

    public void UnPauseTimer()
    {
        isPaused = false;
    }
    
    void Stop()
    {
        MissionControl.missionControl.ChangeSkipSpeedUpButtonSprite(false);
        
        playTime = 0;
        startTime = 0;
        
        slider.value = 1;
        
        // Started by name, so the string must match the Clear method.
        StartCoroutine("Clear", waitOnEnd);
    }

    IEnumerator Clear(float startDelay)
    {
        yield return new CustomWaitForSecondsRealtime(startDelay, () => slider.value = 0);
    }

    /// <summary>
    /// Any type other than Speech gets the measure colour.
    /// </summary>
    private Color GetTypeColor(Type type)
    {
        switch (type)
        {
            case Type.Speech:
                return speechColor;
            default:
                return measureColor;
        }
    }
}
