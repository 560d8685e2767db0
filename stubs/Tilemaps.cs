// A stand-in for Unity's grid and tilemap: cells in a dictionary, with the rectangle and the
// pointy-top hexagon layouts. Only the members HexGame calls.
namespace UnityEngine
{
    public class GridLayout : Component
    {
        public enum CellLayout
        {
            Rectangle,
            Hexagon
        }

        public CellLayout cellLayout;
        public Vector3 cellSize = new(1, 1, 0);

        /// <summary>The cell's corner on a rectangle grid; the cell's centre on a hexagon grid, whose
        /// odd rows are shifted half a cell right and whose rows are three quarters of a cell apart.</summary>
        public Vector3 CellToWorld(Vector3Int cell) => cellLayout == CellLayout.Hexagon
            ? new Vector3((cell.x + (cell.y & 1) * 0.5f) * cellSize.x, cell.y * 0.75f * cellSize.y, 0)
            : new Vector3(cell.x * cellSize.x, cell.y * cellSize.y, 0);

        /// <summary>The cell that holds the point: on a hexagon grid, the one with the nearest centre.</summary>
        public Vector3Int WorldToCell(Vector3 position)
        {
            if (cellLayout == CellLayout.Rectangle)
            {
                return new Vector3Int((int)MathF.Floor(position.x / cellSize.x), (int)MathF.Floor(position.y / cellSize.y), 0);
            }

            var flat = new Vector3(position.x, position.y, 0);
            int row = (int)MathF.Round(position.y / (0.75f * cellSize.y));
            return Enumerable.Range(row - 1, 3)
                .Select(y => new Vector3Int((int)MathF.Round(position.x / cellSize.x - (y & 1) * 0.5f), y, 0))
                .MinBy(cell => Vector3.Distance(flat, CellToWorld(cell)));
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
    }

    public class Tilemap : GridLayout
    {
        private readonly Dictionary<Vector3Int, TileBase> m_tiles = new();

        /// <summary>The lowest corner of the cells that hold a tile.</summary>
        public Vector3Int origin => m_tiles.Count == 0
            ? Vector3Int.zero
            : new Vector3Int(m_tiles.Keys.Min(cell => cell.x), m_tiles.Keys.Min(cell => cell.y), 0);

        public Vector3Int size => m_tiles.Count == 0
            ? Vector3Int.zero
            : new Vector3Int(m_tiles.Keys.Max(cell => cell.x) + 1, m_tiles.Keys.Max(cell => cell.y) + 1, 1) - origin;

        public bool HasTile(Vector3Int position) => m_tiles.ContainsKey(position);

        public TileBase GetTile(Vector3Int position) => m_tiles.GetValueOrDefault(position);

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                m_tiles.Remove(position);
            }
            else
            {
                m_tiles[position] = tile;
            }
        }
    }
}
