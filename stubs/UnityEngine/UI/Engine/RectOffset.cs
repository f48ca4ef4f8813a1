// Stand-in for the Unity engine's UI: RectOffset, the padding of a layout group.
namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}
