/*
 * A grid of map squares, each TileWidth x TileHeight pixels, whose layer tiles are cut from one
 * tile sheet row by row. The camera sees the whole map as its world. A cell outside the map has
 * no square, is not passable and has an empty code value. Pixels map to cells by truncation, so
 * the row of pixels just above the map still reads as row 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GridSystems.AI.PathFinding;
using RenbeTec.GridSystems.Tiling;
using RenbeTec.GridSystems.World;

namespace RenbeTec.GridSystems
{
    public abstract class TileMapBase : IGameGrid
    {
        /// <summary>
        /// The tile index that draws nothing.
        /// </summary>
        public static int TransparentTileNumber = 0;

        private readonly MapSquare[,] _mapCells;

        protected TileMapBase(int mapWidth, int mapHeight, int layers, int tileWidth, int tileHeight,
            Texture2D tileSheet, int viewPortWidth, int viewPortHeight)
        {
            TileWidth = tileWidth;
            TileHeight = tileHeight;
            TileSheet = tileSheet;
            _mapCells = new MapSquare[mapWidth, mapHeight];
            for (int x = 0; x < mapWidth; x++)
            {
                for (int y = 0; y < mapHeight; y++)
                {
                    _mapCells[x, y] = new MapSquare(layers);
                }
            }
            Camera = new Camera(new Rectangle(0, 0, mapWidth * tileWidth, mapHeight * tileHeight),
                viewPortWidth, viewPortHeight);
        }

        public Camera Camera { get; private set; }
        public Texture2D TileSheet { get; private set; }
        public int TileWidth { get; private set; }
        public int TileHeight { get; private set; }

        public int GridWidth { get { return _mapCells.GetLength(0); } }
        public int GridHeight { get { return _mapCells.GetLength(1); } }

        public MapSquare GetMapSquareAtCell(int cellX, int cellY)
        {
            if (cellX < 0 || cellY < 0 || cellX >= GridWidth || cellY >= GridHeight)
                return null;
            return _mapCells[cellX, cellY];
        }

        public void SetMapSquareAtCell(int cellX, int cellY, MapSquare mapSquare)
        {
            _mapCells[cellX, cellY] = mapSquare;
        }

        public Rectangle TileSourceRectangle(int tileIndex)
        {
            int tilesPerRow = TileSheet.Width / TileWidth;
            return new Rectangle((tileIndex % tilesPerRow) * TileWidth, (tileIndex / tilesPerRow) * TileHeight,
                TileWidth, TileHeight);
        }

        public Vector2 CellWorldLocation(int cellX, int cellY)
        {
            return new Vector2(cellX * TileWidth, cellY * TileHeight);
        }

        public Vector2 CellWorldLocation(Vector2 cell)
        {
            return CellWorldLocation((int)cell.X, (int)cell.Y);
        }

        public Vector2 GetCellByPixel(Vector2 pixelLocation)
        {
            return new Vector2((int)(pixelLocation.X / TileWidth), (int)(pixelLocation.Y / TileHeight));
        }

        public bool CellIsPassable(int cellX, int cellY)
        {
            MapSquare mapSquare = GetMapSquareAtCell(cellX, cellY);
            return mapSquare != null && mapSquare.Passable;
        }

        public bool CellIsPassable(Vector2 cell)
        {
            return CellIsPassable((int)cell.X, (int)cell.Y);
        }

        public string CellCodeValue(Vector2 cell)
        {
            MapSquare mapSquare = GetMapSquareAtCell((int)cell.X, (int)cell.Y);
            return mapSquare == null ? string.Empty : mapSquare.CodeValue;
        }
    }
}
