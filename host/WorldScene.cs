/*
 * Builds a world scene in code from its config. A World object holds the config and a location
 * marker prefab, and under it a grid carries a 32 by 32 grass map on three tilemaps. After the
 * tiles, the locations, mines, quest characters, map handler, effects and NPCs are added in that
 * order. AddMines and BuildNPCs receive the World component made first, and the locations go under
 * the wrapper that CreateLocationMarkers is later attached to.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;

namespace Host
{
    /// <summary>
    /// A world scene: a small tile map walled at its border, with a few trees and a road, the World
    /// object that names its config, and the wrapper that holds the world's locations.
    /// </summary>
    public static partial class WorldScene
    {
        /// <summary>
        /// Side length in tiles: cells run from 0 to 31 on each axis, and the border ring is every
        /// cell where x or y is 0 or 31.
        /// </summary>
        public const int Size = 32;

        /// <summary>Tiles the hero cannot walk on inside the border: tree tiles.</summary>
        public static readonly Vector2Int[] Trees = { new Vector2Int(7, 7), new Vector2Int(8, 7), new Vector2Int(15, 3), new Vector2Int(3, 12) };

        public static void Build(WorldConfigSO config)
        {
            GameObject world = Make.Obj("World");
            world.tag = "World";
            // This one prefab goes both to the World component here and to the
            // CreateLocationMarkers component added further down.
            GameObject marker = Make.Prefab("LocationMarker", typeof(SpriteRenderer));
            Make.Set(world.AddComponent<World>(), ("_worldConfig", config), ("_locationMarkerPrefab", marker));

            Transform grid = Make.Obj("Grid", world.transform).transform;
            Tilemap ground = Make.Obj("Ground", grid, typeof(Tilemap), typeof(TilemapRenderer)).GetComponent<Tilemap>();
            Tilemap walls = Make.Obj("Collision", grid, typeof(Tilemap), typeof(TilemapRenderer), typeof(TilemapCollider2D)).GetComponent<Tilemap>();
            Tilemap trees = Make.Obj("Hero Layer Y-sort", grid, typeof(Tilemap), typeof(TilemapRenderer)).GetComponent<Tilemap>();
            // Each tile is a new asset with only its name set, and one instance is shared by every
            // cell of its kind.
            TileBase grass = ScriptableObject.CreateInstance<Tile>();
            grass.name = "Grass";
            TileBase wall = ScriptableObject.CreateInstance<Tile>();
            wall.name = "Wall";
            TileBase tree = ScriptableObject.CreateInstance<Tile>();
            tree.name = "Tree";
            for (int x = 0; x < Size; x++)
            {
                for (int y = 0; y < Size; y++)
                {
                    ground.SetTile(new Vector3Int(x, y, 0), grass);
                    // With Size 32 this walls 124 cells: four sides of 32, minus the 4 corners
                    // that two sides share.
                    if (x == 0 || y == 0 || x == Size - 1 || y == Size - 1) walls.SetTile(new Vector3Int(x, y, 0), wall);
                }
            }
            // Trees sit on their own layer, and that layer has no TilemapCollider2D, so the tree
            // tiles get no physics collider here.
            foreach (Vector2Int cell in Trees) trees.SetTile(new Vector3Int(cell.x, cell.y, 0), tree);
            // This runs only after every ground, wall and tree tile is set, so it sees the
            // finished grid.
            BuildWalkability(grid);

            GameObject locations = Make.Obj("LocationsWrapper");
            locations.tag = "LocationsWrapper";
            AddLocations(config, locations.transform);
            AddMines(config, world.GetComponent<World>(), locations.transform);
            AddQuestNPCs(config);
            // The component is added only after AddLocations and AddMines have put their objects
            // under the wrapper.
            Make.Set(locations.AddComponent<CreateLocationMarkers>(),
                ("markerPrefab", marker), ("lightPrefab", Make.Prefab("LocationLight", typeof(Light2D))));
            Make.Obj("WorldMapHandler", null, typeof(WorldMapHandler));
            BuildEffects(config);
            BuildNPCs(config, world.GetComponent<World>());
        }
    }
}
