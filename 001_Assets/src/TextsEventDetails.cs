/*
 * Event details that carry a speech text and an optional label; both constructors set the start
 * time to now again.
 */
using System;
using UnityEngine;

[Serializable]
public class TextsEventDetails : SimpleEventDetails
{
    [SerializeField] internal String label;
    [SerializeField] internal String speech;

    public TextsEventDetails(String speech)
    {
        _startTime = DateTime.Now;
        this.speech = speech;
    }

    public TextsEventDetails(String speech, String label)
    {
        _startTime = DateTime.Now;
        this.speech = speech;
        this.label = label;
    }
}
