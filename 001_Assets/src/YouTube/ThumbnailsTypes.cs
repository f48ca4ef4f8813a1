/*
 * Names the five thumbnail sizes in the same order as the fields of the Thumbnails struct.
 */
using UnityEngine;

namespace YouTube
{
    public enum ThumbnailsTypes
    {
        Default,
        Medium,
        High,
        Standard,
        Maxres
    }
}
