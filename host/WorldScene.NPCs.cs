using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The world's own NPCs: the casual NPCs and animals of its config (each config probability is
    /// its share of the World's NPC count, e.g. 15 of 20 is 3), the targets casual NPCs stroll
    /// between, and, in the open air, the blacksmith with its working day.
    /// </summary>
    public static partial class WorldScene
    {
        public static readonly Vector2Int[] MovementGraph =
            { new Vector2Int(13, 4), new Vector2Int(20, 8), new Vector2Int(12, 13), new Vector2Int(24, 19), new Vector2Int(8, 18) };
        /// <summary>Where the road leaves the world, at its two ends.</summary>
        public static readonly Vector2Int[] NPCPassages = { new Vector2Int(1, 6), new Vector2Int(30, 5) };
        public static readonly Vector2Int BlacksmithWork = new Vector2Int(11, 4), BlacksmithHut = new Vector2Int(12, 4);

        private static void BuildNPCs(WorldConfigSO config, World world)
        {
            Engine.SetField(world, "_casualNPCs", config.casualNPCs.Select(c => new WorldNPCSpawnData
            {
                npcSO = c.characterSO, spawnCount = Math.Max(1, c.probability * world.GetNPCSpawnCount() / 100)
            }).ToList());
            Targets("MovementGraph", MovementGraph);
            Targets("NPCPassages", NPCPassages);
            if (config.isUnderground || config.isInterior || config.isMiningLocation) return;

            GameObject blacksmith = Make.Obj("Blacksmith");
            blacksmith.transform.position = new Vector3(BlacksmithHut.x, BlacksmithHut.y, 0);
            Make.Obj("Blacksmith Visual", blacksmith.transform, typeof(SpriteRenderer), typeof(Animator));
            Make.Set(blacksmith.AddComponent<Blacksmith>(), ("_workPlacePosition", BlacksmithWork), ("_hutPosition", BlacksmithHut),
                ("_strollWaypoints", new[] { new Vector2Int(16, 6), new Vector2Int(20, 5) }));
        }

        private static void Targets(string tag, IEnumerable<Vector2Int> tiles)
        {
            GameObject wrapper = Make.Obj(tag);
            wrapper.tag = tag;
            foreach (Vector2Int tile in tiles)
                Make.Obj($"Target {tile.x},{tile.y}", wrapper.transform).transform.position = new Vector3(tile.x, tile.y, 0);
        }
    }
}
