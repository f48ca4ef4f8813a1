/*
 * Collects code-run occasions in the order they arrive; each addition is followed by SetDuration
 * with NaN, the default the Finilize overloads use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CodeRunEventDetails : SimpleEventDetails
{
    [SerializeField]
    internal List<CodeRunOccasion> occasions = new List<CodeRunOccasion>();

    public void AddOccasion(CodeRunOccasion occasion)
    {
        occasions.Add(occasion);
        SetDuration(float.NaN);
    }
}
