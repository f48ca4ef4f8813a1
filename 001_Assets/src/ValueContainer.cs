/*
 * Serializable wrapper around one string; the parameterless constructor leaves it null.
 */
using UnityEngine;

[System.Serializable]
public class ValueContainer
{
    [SerializeField] internal string value;
    
    public ValueContainer(string value)
    {
        this.value = value;
    }

    public ValueContainer()
    {
    }
}
