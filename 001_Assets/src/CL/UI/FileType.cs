/*
 * Lists kinds of media file, with None as the enum's default zero value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI
{
    public enum FileType
    {
        None,
        Image,
        Video,
        Audio
    }
}
