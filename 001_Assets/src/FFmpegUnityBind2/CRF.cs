/*
 * Holds quality constants on one scale, where the maximum-quality value 1 is smaller than the
 * minimum-quality value 51, so quality rises as the number falls.
 */
using UnityEngine;

namespace FFmpegUnityBind2
{
    static class CRF {
        public const int MAX_QUALITY = 1;
        public const int MIN_QUALITY = 51;
        public const int DEFAULT_QUALITY = 23;
    }
}
