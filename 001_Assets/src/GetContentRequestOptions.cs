/*
 * One content query: a key plus a copied tag array; GetOnlyTags uses "_id" as the key.
 */
using System;
using UnityEngine;

[Serializable]
public class GetContentRequestOptions
{
    [SerializeField]
    private string key;

    [SerializeField]
    private string[] tags;

    public GetContentRequestOptions(string key, string[] tags)
    {
        this.key = key;
        // Copying the array keeps the caller's later changes out of this request.
        this.tags = new string[tags.Length];
        tags.CopyTo(this.tags, 0);
    }

    public static GetContentRequestOptions GetOnlyTags(string[] tags)
    {
        return new GetContentRequestOptions("_id", tags);
    }
}
