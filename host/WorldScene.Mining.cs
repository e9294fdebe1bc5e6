using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class WorldScene
    {
        /// <summary>
        /// The mines of each world scene, by scene name: asset (under ScriptableObjects/Locations/Mines),
        /// kind and the tiles it covers. A mining world's own mine (kind World) is the World's; an area
        /// mine reports the hero walking in and out of its tiles, a spot mine the hero stepping on its
        /// tile. The server stand-in draws the ores on the same tiles (GameState.Mining.cs).
        /// </summary>
        private static readonly Dictionary<string, (string asset, Type kind, int x0, int y0, int x1, int y1)[]> Mines = new()
        {
            ["YobosMine"] = new[] { ("Yobos Mine", typeof(World), 6, 2, 11, 4) },
            ["SouthYobos"] = new[]
            {
                ("Copper Pit", typeof(AreaMine), 18, 14, 20, 16),
                ("Ruby Vein", typeof(SpotMine), 14, 10, 14, 10),
            },
        };

        /// <summary>
        /// The world's mines, beside its locations, each with a trigger collider over its tiles (a
        /// quarter tile in from their edges, so the hero is in when it is more than a quarter tile on
        /// them), and the wrapper that holds the ores MineCtrl loads.
        /// </summary>
        private static void AddMines(WorldConfigSO config, World world, Transform wrapper)
        {
            if (!Mines.TryGetValue(config.sceneName, out var mines)) return;
            Make.Obj("MiningOresWrapper").tag = "MiningOresWrapper";
            foreach (var (asset, kind, x0, y0, x1, y1) in mines)
            {
                MineSO mine = Resources.Load<MineSO>("ScriptableObjects/Locations/Mines/" + asset);
                if (kind == typeof(World))
                {
                    Make.Set(world, ("_mine", mine));
                    continue;
                }
                GameObject go = Make.Obj(asset, wrapper, kind, typeof(BoxCollider2D));
                go.transform.position = new Vector3((x0 + x1) / 2f, (y0 + y1) / 2f, 0);
                BoxCollider2D area = go.GetComponent<BoxCollider2D>();
                area.isTrigger = true;
                area.size = new Vector2(x1 - x0 + 0.5f, y1 - y0 + 0.5f);
                Make.Set(go.GetComponent(kind), ("_mineSO", mine));
            }
        }
    }
}
