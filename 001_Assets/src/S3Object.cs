/*
 * Holds one entry of a storage listing: key, modification time, ETag, size, storage class and
 * tags. CompareTo reverses the time comparison, so sorting gives the newest objects first;
 * comparing with null or a non-S3Object returns 1.
 */
using System;
using System.Collections.Generic;


public class S3Object : IComparable
{
    public S3Object()
    {
        Tags = new Dictionary<String, String>();
    }

    public String Key;
    public DateTime LastModified;
    public String ETag;
    public Int64 Size;
    public String StorageClass;
    public readonly Dictionary<String, String> Tags;

    public Int32 CompareTo(Object o)
    {
        if (o == null)
            return 1;

        S3Object obj = o as S3Object;

        if (obj == null)
            return 1;
        else
            return obj.LastModified.CompareTo(LastModified);
    }
}
