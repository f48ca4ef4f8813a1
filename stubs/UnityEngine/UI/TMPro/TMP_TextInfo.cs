// Stand-in for TextMeshPro: TMP_TextInfo and TMP_LinkInfo (the links of a text), and TMP_TextUtilities.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public List<TMP_LinkInfo> linkInfo { get; } = new List<TMP_LinkInfo>();
    }

    public struct TMP_LinkInfo
    {
        private readonly string linkId;

        public TMP_LinkInfo(string linkId)
        {
            this.linkId = linkId;
        }

        public string GetLinkID() => linkId;
    }

    public static class TMP_TextUtilities
    {
        /// <summary>No glyph is laid out on screen, so no link lies under any point: -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }
}
