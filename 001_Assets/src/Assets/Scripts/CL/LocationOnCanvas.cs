/*
 * Describes a block's rectangle on the canvas grid as width, height and top-left cell. Helpers
 * give its far edges and area, order locations in reading order and compare them field by field.
 * Because this is a mutable struct, the setters change only the copy they are called on.
 * InitialLocationOnCanvas pairs a location with an occupied flag.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.CL
{
    [Serializable]
    public struct LocationOnCanvas : IComparable<LocationOnCanvas>
    {

        public int Width;
        public int Height;

        public int PosX;
        public int PosY;

        public LocationOnCanvas(int sizeX, int sizeY, int posX, int posY)
        {

            Width = sizeX;
            Height = sizeY;
            PosX = posX;
            PosY = posY;
        }
        public LocationOnCanvas(Vector2Int size, Vector2Int position)
        {
            Width = size.x;
            Height = size.y;
            PosX = position.x;
            PosY = position.y;
        }

        /// <summary>
        /// Edges are exclusive: a block at PosX 3 with Width 2 covers columns 3 and 4 and returns
        /// 5. Y grows downward, so the bottom point is PosY + Height.
        /// </summary>
        public int GetRightPoint() { return PosX + Width; }
        public int GetBottomPoint() { return PosY + Height; }
        public void SetPosY(int posY) {
            this.PosY = posY; 
        }
        public void SetWidth(int width) => Width = width;
        public void SetHeight(int height) => Height = height;


        public Vector2Int Size => new Vector2Int(Width, Height);
        public Vector2Int Position => new Vector2Int(PosX, PosY);

        public int GetSquare() { return Width * Height; }



        /// <summary>
        /// Adds all four fields component by component, sizes included.
        /// </summary>
        public static LocationOnCanvas operator +(LocationOnCanvas a, LocationOnCanvas b) => 
            new LocationOnCanvas(a.Width + b.Width, a.Height + b.Height, a.PosX + b.PosX, a.PosY + b.PosY);



        /// <summary>
        /// Orders top to bottom, then left to right within a row, so (PosX 5, PosY 1) comes before
        /// (PosX 0, PosY 2). Size is ignored: two locations of different size at the same spot
        /// compare as 0.
        /// </summary>
        public int CompareTo(LocationOnCanvas other)
        {

            if (PosY > other.PosY) return 1;
            if (PosY < other.PosY) return -1;
            if (PosY == other.PosY)
            {
                if (PosX > other.PosX) return 1;
                if (PosX < other.PosX) return -1;
                if (PosX == other.PosX) return 0;
            }
            return 0;

        }


        public override string ToString()
        {
            return $"Size XY: {Width}x{Height}, Pos XY: {PosX}:{PosY}, Square: {GetSquare()}";
        }

        public bool Equals(LocationOnCanvas other)
        {
            return PosX == other.PosX && PosY == other.PosY && Width == other.Width && Height == other.Height;
        }
    }
    public class InitialLocationOnCanvas
    {
        public LocationOnCanvas Location;
        /// <summary>
        /// Set to false by the constructor.
        /// </summary>
        public bool InitialPositionOccupied;

        public InitialLocationOnCanvas(LocationOnCanvas location)
        {
            Location = location;
            InitialPositionOccupied = false;
        }
    }
}
