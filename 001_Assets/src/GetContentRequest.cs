/*
 * Wraps a fresh copy of the options array, so later changes to the caller's array do not reach the
 * request.
 */
using System;
using UnityEngine;

[Serializable]
public class GetContentRequest
{
    [SerializeField]
    private GetContentRequestOptions[] options;

    public GetContentRequest(GetContentRequestOptions[] options)
    {
        this.options = new GetContentRequestOptions[options.Length];
        options.CopyTo(this.options, 0);
    }
}
