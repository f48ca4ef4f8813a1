/*
 * An occasion carrying a header and body text; its type defaults to "Run code".
 */
using System;
using UnityEngine;

[Serializable]
public class CodeRunOccasion : Occasion
{
    [SerializeField]
    internal string header;
    [SerializeField]
    internal string body;

    public CodeRunOccasion(string header, string body, string type = "Run code") : base(type)
    {
        this.header = header;
        this.body = body;
    }
}
