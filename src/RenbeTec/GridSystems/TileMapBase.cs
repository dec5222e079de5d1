using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GridSystems.Tiling;
using RenbeTec.GridSystems.World;

namespace RenbeTec.GridSystems
{
    public abstract class TileMapBase
    {
        public static int TransparentTileNumber = 0;
        public Camera Camera { get { throw new NotImplementedException(); } }
        public Texture2D TileSheet { get { throw new NotImplementedException(); } }
        public int TileWidth { get { throw new NotImplementedException(); } }
        public int TileHeight { get { throw new NotImplementedException(); } }
        public MapSquare GetMapSquareAtCell(int cellX, int cellY) { throw new NotImplementedException(); }
        public Rectangle TileSourceRectangle(int tileIndex) { throw new NotImplementedException(); }
        public Vector2 CellWorldLocation(int cellX, int cellY) { throw new NotImplementedException(); }
        public Vector2 CellWorldLocation(Vector2 cell) { throw new NotImplementedException(); }
        public Vector2 GetCellByPixel(Vector2 pixelLocation) { throw new NotImplementedException(); }
        public bool CellIsPassable(Vector2 cell) { throw new NotImplementedException(); }
        public string CellCodeValue(Vector2 cell) { throw new NotImplementedException(); }
    }
}
