/*
 * Event details that add numeric values to a list in call order, on top of the description and
 * location taken by the base constructors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TaskDetails : EventDetails
{
    public enum Occasions
    {
        Restart,
        Break,
        SpeedUp
    }

    [SerializeField] internal List<Double> values = new List<Double>();

    public TaskDetails() : base() { }

    public TaskDetails(String description) : base(description) { }

    public TaskDetails(String description, String location) : base(description, location) { }

    public void AddValue(Double value)
    {
        values.Add(value);
    }
}
