using UnityEngine;

namespace Host
{
    public static partial class WorldScene
    {
        /// <summary>
        /// South Yobos' hermit, on tile (2, 9): an NPC placed in the scene for the quests that
        /// activate him (WorldNPC), hidden until one does.
        /// </summary>
        private static void AddQuestNPCs(WorldConfigSO config)
        {
            if (config.sceneName != "SouthYobos") return;
            GameObject hermit = Make.Obj("Hermit Oswin");
            hermit.transform.position = new Vector3(2, 9, 0);
            Make.Set(hermit.AddComponent<NPCdynamic>(), ("_manualFacing", "right"), ("chaseAlertPrefab", SharedScene.QuestDialogIcon()),
                ("_manualNPCSO", Resources.Load<CharacterSO>("ScriptableObjects/Characters/Quest/Hermit Oswin")));
            Make.Set(hermit.AddComponent<WorldNPC>(), ("questNpcSO", Resources.Load<QuestNPCSO>("ScriptableObjects/QuestNPCs/Hermit Oswin")));
            hermit.SetActive(false);
        }
    }
}
