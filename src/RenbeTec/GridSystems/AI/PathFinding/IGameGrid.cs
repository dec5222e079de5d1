/*
 * Gives a grid's width and height and tests whether a cell is passable, by ints or by Vector2.
 */
using Microsoft.Xna.Framework;

namespace RenbeTec.GridSystems.AI.PathFinding
{
    public interface IGameGrid
    {     
        int GridWidth { get; }
        int GridHeight { get; }
        bool CellIsPassable(int cellX, int cellY);
        bool CellIsPassable(Vector2 cell);
    }
}
