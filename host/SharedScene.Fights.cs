using UnityEngine;

namespace Host
{
    /// <summary>
    /// What fights need in the Shared scene: the NPC and monstrum prefabs NPCCtrl instantiates, the
    /// fight sequencer with its sounds, the floating damage texts and the camera shake.
    /// </summary>
    public static partial class SharedScene
    {
        private static void BuildFights(Transform ui, NPCCtrl npcs)
        {
            NPCdynamic npc = Make.Prefab("NPC", typeof(NPCdynamic)).GetComponent<NPCdynamic>();
            Make.Set(npc, ("chaseAlertPrefab", Make.Prefab("ChaseAlert", typeof(SpriteRenderer), typeof(Animator))));
            // A monstrum adds no collider itself: its prefab has the box a tap hits.
            MonstrumDynamic monstrum = Make.Prefab("Monstrum", typeof(MonstrumDynamic), typeof(BoxCollider2D)).GetComponent<MonstrumDynamic>();
            Make.Set(npcs, ("_npcDynamicPrefab", npc), ("_monstrumDynamicPrefab", monstrum), ("saveDebugFightJson", false));

            // The sequencer's own object: a second copy destroys its whole object.
            GameObject sequencer = Make.Obj("FightSequencer", null, typeof(AudioSource));
            Make.Set(sequencer.AddComponent<FightSequencer>(), ("_audioSource", sequencer.GetComponent<AudioSource>()),
                ("_attackSound", Make.Art<AudioClip>("Attack")), ("_enemyHitSound", Make.Art<AudioClip>("Enemy Hit")),
                ("_victoryScreamSound", Make.Art<AudioClip>("Victory Scream")));
            Make.Set(Make.Obj("DamageTextSpawner", null, typeof(DamageTextSpawner)).GetComponent<DamageTextSpawner>(),
                ("uiCanvas", ui.GetComponent<Canvas>()));
            Make.Obj("CameraShake", null, typeof(CameraShake));
        }
    }
}
