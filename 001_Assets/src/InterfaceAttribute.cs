using System;
using UnityEngine;

/// <summary>
/// Marks an Object field (or a list of them) that must hold something implementing the given
/// interface; the inspector offers only such objects.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class InterfaceAttribute : PropertyAttribute
{
    public Type Type { get; }

    public InterfaceAttribute(Type type)
    {
        Type = type;
    }
}
