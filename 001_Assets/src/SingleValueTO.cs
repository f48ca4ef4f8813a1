using System;
using UnityEngine;

/// <summary>
/// Transfer object holding one string value; the international variants extend it.
/// </summary>
[Serializable]
public class SingleValueTO
{
    [SerializeField]
    internal string value;
}
