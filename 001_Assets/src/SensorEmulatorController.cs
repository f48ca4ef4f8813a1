/*
 * A singleton slider window that emulates a sensor reading. SetLab opens the window, picks a value
 * range for the sensor type and resets the slider. Other code reads Value; TimeValueRepository
 * uses it to stretch sound samples and to set the pulse cut-off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Assets.Scripts.Naurasha;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SensorEmulatorController : MonoBehaviour
{
    [SerializeField] private Slider _slider;
    [SerializeField] private GameObject window;
    [SerializeField] private TimeValueRepository soundRepository;
    [SerializeField] private TimeValueRepository pulseRepository;
    [SerializeField] private GameObject hintToggle;

    public static SensorEmulatorController Instance { get; private set; }

    void Awake()
    {
        // The first instance stays. A later one replaces it only when
        // PreloaderContent.outOfAccount is set; otherwise it destroys its own object.
        if (Instance == null)
            Instance = this;
        else
        {
            if (PreloaderContent.outOfAccount)
                Instance = this;
            else
            {
                Destroy(gameObject);
                return;
            }
        }
            
        
        SetSliderBorders(0,100);
    }

    public List<double> SoundValues => soundRepository.GetSoundValues();

    public List<double> PulseValues => pulseRepository.GetPulseValues();

    public void SetSliderBorders(float min, float max)
    {
        if (_slider == null) return;
        _slider.minValue = min;
        _slider.maxValue = max;
        // This sets the value to half the span rather than the midpoint. For example, -20..110
        // gives 65 and -5..5 gives 5.
        _slider.value = (max - min)/2;
        
    }

    public float Value => _slider.value;

    public void Hide() => window.SetActive(false);

    public void ShowHint(bool state) => hintToggle.SetActive(state);
    
    public void CorrectSliderInPower(double value)
    {
        // Both bounds move by the same amount, so the span stays the same.
        _slider.minValue += Convert.ToSingle(value);
        _slider.maxValue += Convert.ToSingle(value);
    }

    public void SetLab(SensorType sensorType)
    {
        // Sensor types missing from the switch keep the 0..100 range.
        float min = 0, max = 100;
        window.transform.localPosition = TaskManager.taskManager == null ? new Vector3(0, -80, 0) : new Vector3(0, 0, 0);
        window.SetActive(true);
        switch (sensorType)
        {
            case SensorType.Temperature:
                min = -20;
                max = 110;
                break;
            case SensorType.Light:
                min = 0;
                max = 1050;
                break;
            case SensorType.Sound:
                min = 0;
                max = 2;
                break;
            case SensorType.Electricity:
                min = -5;
                max = 5;
                break;
            case SensorType.Magnet:
                min = -40.5f;
                max = 40.5f;
                break;
            case SensorType.Ph:
                min = 1;
                max = 13;
                break;
            case SensorType.Pulse:
                min = 0;
                max = 150;
                break;
            case SensorType.Power:
                min = 0;
                max = 200;
                break;
        }
        SetSliderBorders(min,max);
    }
}
