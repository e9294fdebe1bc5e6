// Stand-in for UnityEngine.GridLayout and UnityEngine.Tilemaps (Tilemap, tiles, TilemapRenderer,
// TilemapCollider2D): tiles are stored per cell; cells are 1x1 world units from the object's position.
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        /// <summary>Cell (x, y) covers [x, x+1) x [y, y+1) in world units, counted from the object's position.</summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 origin = transform.position;
            return new Vector3Int(Mathf.FloorToInt(worldPosition.x - origin.x), Mathf.FloorToInt(worldPosition.y - origin.y), 0);
        }

        /// <summary>The world position of the cell's lower-left corner.</summary>
        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            Vector3 origin = transform.position;
            return new Vector3(origin.x + cellPosition.x, origin.y + cellPosition.y, origin.z);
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
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class Tilemap : GridLayout
    {
        [SerializeField] private Color m_Color = Color.white;
        private readonly Dictionary<Vector3Int, TileBase> m_Tiles = new Dictionary<Vector3Int, TileBase>();

        public Color color { get => m_Color; set => m_Color = value; }

        /// <summary>The smallest box of cells holding every tile (z size 1); empty when there are none.</summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (m_Tiles.Count == 0)
                    return new BoundsInt(Vector3Int.zero, Vector3Int.zero);
                int minX = int.MaxValue, minY = int.MaxValue, minZ = int.MaxValue;
                int maxX = int.MinValue, maxY = int.MinValue, maxZ = int.MinValue;
                foreach (Vector3Int p in m_Tiles.Keys)
                {
                    minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
                    minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
                    minZ = Mathf.Min(minZ, p.z); maxZ = Mathf.Max(maxZ, p.z);
                }
                return new BoundsInt(new Vector3Int(minX, minY, minZ), new Vector3Int(maxX - minX + 1, maxY - minY + 1, maxZ - minZ + 1));
            }
        }

        public Vector3Int origin => cellBounds.position;
        public Vector3Int size => cellBounds.size;

        /// <summary>cellBounds always fits the tiles, so there is nothing to shrink.</summary>
        public void CompressBounds() { }

        /// <summary>A null tile clears the cell.</summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
                m_Tiles.Remove(position);
            else
                m_Tiles[position] = tile;
        }

        public TileBase GetTile(Vector3Int position)
        {
            return m_Tiles.TryGetValue(position, out TileBase tile) ? tile : null;
        }

        public bool HasTile(Vector3Int position) => m_Tiles.ContainsKey(position);
    }

    public class TilemapRenderer : Renderer
    {
    }

    /// <summary>A solid unit square on every cell of the object's Tilemap that has a tile.</summary>
    public class TilemapCollider2D : Collider2D
    {
        public override bool OverlapPoint(Vector2 point)
        {
            Tilemap map = GetComponent<Tilemap>();
            return map != null && map.HasTile(map.WorldToCell(point));
        }

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            Tilemap map = GetComponent<Tilemap>();
            BoundsInt cells = map != null ? map.cellBounds : new BoundsInt(Vector3Int.zero, Vector3Int.zero);
            Vector3 origin = transform.position;
            min = new Vector2(origin.x + cells.xMin, origin.y + cells.yMin);
            max = new Vector2(origin.x + cells.xMax, origin.y + cells.yMax);
        }

        internal override bool OverlapsBox(Vector2 min, Vector2 max)
        {
            return AnyTile(min, max, (cellMin, cellMax) => BoxesOverlap(cellMin, cellMax, min, max));
        }

        internal override bool Overlaps(Collider2D other)
        {
            other.GetBox(out Vector2 min, out Vector2 max);
            return AnyTile(min, max, other.OverlapsBox);
        }

        /// <summary>Whether a tiled cell touching the box [min, max] passes the test.</summary>
        private bool AnyTile(Vector2 min, Vector2 max, System.Func<Vector2, Vector2, bool> test)
        {
            Tilemap map = GetComponent<Tilemap>();
            if (map == null)
                return false;
            Vector3 origin = transform.position;
            Vector3Int from = map.WorldToCell(min), to = map.WorldToCell(max);
            for (int x = from.x; x <= to.x; x++)
            {
                for (int y = from.y; y <= to.y; y++)
                {
                    Vector2 cellMin = new Vector2(origin.x + x, origin.y + y);
                    if (map.HasTile(new Vector3Int(x, y, 0)) && test(cellMin, cellMin + Vector2.one))
                        return true;
                }
            }
            return false;
        }
    }
}
