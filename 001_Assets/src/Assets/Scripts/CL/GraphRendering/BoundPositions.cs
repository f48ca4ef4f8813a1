/*
 * Holds the four edges of a drawing area and can shrink them inward by fractions of the area's own
 * size.
 */
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public class BoundPositions
    {
        public float Top { get; private set; }
        public float Right { get; private set; }
        public float Bottom { get; private set; }
        public float Left { get; private set; }

        public BoundPositions(float top, float right, float bottom, float left)
        {
            Top = top;
            Right = right;
            Bottom = bottom;
            Left = left;
        }

        /// <summary>
        /// Height and width are read before any edge moves, so all four shifts use the original
        /// size. Example: Top 100, Bottom 0, Right 200, Left 0, with offsets 0.05, 0.1 and 0.1,
        /// gives Top 90, Right 190, Bottom 10 and Left 20.
        /// </summary>
        public void AddOffsets(float graphOffset, float bottomOffsetPercent, float leftOffsetPercent)
        {
            float height = Top - Bottom;
            float width = Right - Left;
            
            this.Top -= height * graphOffset * 2;
            this.Right -= width * graphOffset;
            this.Bottom += height * bottomOffsetPercent;
            this.Left += width * leftOffsetPercent;
        }

        public override string ToString() => $"T {Top}, R {Right}, B {Bottom}, L {Left} ";
    }
}
