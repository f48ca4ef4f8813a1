/*
 * Adds a language field to the single inherited value.
 */
using System;
using UnityEngine;

[Serializable]
public class InternationalValueTO : SingleValueTO
{
    [SerializeField]
    internal string language;
}
