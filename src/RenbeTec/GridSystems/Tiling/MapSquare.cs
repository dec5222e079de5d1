/*
 * One map cell: tile indices and rotations per layer, sized by the layer count, plus passability
 * and a code string.
 */
namespace RenbeTec.GridSystems.Tiling
{
    public class MapSquare
    {
        public int[] LayerTiles;
        public int[] Rotations;
        public bool Passable = true;
        public string CodeValue = string.Empty;

        public MapSquare(int layers)
        {
            LayerTiles = new int[layers];
            Rotations = new int[layers];
        }
    }
}
