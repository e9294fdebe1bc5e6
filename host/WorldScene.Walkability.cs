using UnityEngine;
using UnityEngine.Tilemaps;

namespace Host
{
    /// <summary>
    /// What WorldMapHandler reads the walkable tiles from, besides the walls' collider layer: a road
    /// two tiles wide, cheaper to walk, and the hidden layer that blocks the tree tiles.
    /// </summary>
    public static partial class WorldScene
    {
        /// <summary>The road's two rows, from wall to wall.</summary>
        public const int RoadY = 5;

        private static void BuildWalkability(Transform grid)
        {
            Tilemap road = Make.Obj("Road", grid, typeof(Tilemap), typeof(TilemapRenderer)).GetComponent<Tilemap>();
            Tilemap hidden = Make.Obj("HiddenCollision", grid, typeof(Tilemap), typeof(TilemapRenderer)).GetComponent<Tilemap>();
            TileBase stones = ScriptableObject.CreateInstance<Tile>();
            stones.name = "Road";
            TileBase blocked = ScriptableObject.CreateInstance<Tile>();
            blocked.name = "Blocked";
            for (int x = 1; x < Size - 1; x++)
            {
                road.SetTile(new Vector3Int(x, RoadY, 0), stones);
                road.SetTile(new Vector3Int(x, RoadY + 1, 0), stones);
            }
            foreach (Vector2Int cell in Trees) hidden.SetTile(new Vector3Int(cell.x, cell.y, 0), blocked);
        }
    }
}
