/*
 * Adds a password to the inherited value and language fields.
 */
using System;
using UnityEngine;

[Serializable]
public class InternationalDoubleValueTO : InternationalValueTO
{
    [SerializeField]
    internal string password;
}
