using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The quests of the Shared scene: the quest panel of the menus with its filters and row prefab,
    /// and the prefabs QuestTracker places in the world (quest marker, trigger zone, dialog icon and
    /// the NPC a quest step spawns).
    /// </summary>
    public static partial class SharedScene
    {
        private static void BuildQuests(Transform ui, QuestTracker tracker)
        {
            // The filter buttons are found by their names.
            Transform panel = ui.Find("QuestsPanel");
            Transform filters = Make.Ui("Filters", panel).transform;
            foreach (string filter in new[] { "In Progress", "On Hold", "Completed" })
                Make.Button(filter, filters, filter);
            Make.Button("CloseButton", Make.Ui("Top Bar", panel).transform, "x");
            QuestRow row = Make.Prefab("QuestRow", typeof(RectTransform), typeof(QuestRow)).GetComponent<QuestRow>();
            Image done = Make.Ui("Done", row.transform, typeof(Image)).GetComponent<Image>();
            done.sprite = Make.Art<Sprite>("Quest Completed");
            Make.Set(row, ("_titleText", Make.Text("Title", row.transform)), ("_progressText", Make.Text("Progress", row.transform)),
                ("_trackButtonUnchecked", Make.Button("Track", row.transform, "Track")),
                ("_trackButtonChecked", Make.Button("Untrack", row.transform, "Untrack")), ("_completedIcon", done));
            Make.Set(panel.gameObject.AddComponent<UIQuestPanel>(), ("_UIMenu", ui.Find("UIMenu").GetComponent<UIMenu>()),
                ("_filtersWrapper", filters), ("_questsListContainer", Make.Ui("Quests", panel).transform), ("_questRowPrefab", row));

            // A trigger reaches the tiles around what it sits on.
            GameObject trigger = Make.Prefab("QuestTrigger", typeof(CircleCollider2D), typeof(QuestTrigger));
            trigger.GetComponent<CircleCollider2D>().isTrigger = true;
            trigger.GetComponent<CircleCollider2D>().radius = 1f;
            GameObject icon = QuestDialogIcon();
            NPCdynamic npc = Make.Prefab("QuestNPC", typeof(NPCdynamic)).GetComponent<NPCdynamic>();
            Make.Set(npc, ("chaseAlertPrefab", icon));
            Make.Set(tracker, ("questMarkerPrefab", Make.Prefab("QuestMarker", typeof(SpriteRenderer))), ("questTriggerPrefab", trigger),
                ("questDialogIconPrefab", icon), ("defaultQuestNPCPrefab", npc),
                ("defaultQuestNPCCharacterSO", Resources.Load<CharacterSO>("ScriptableObjects/Characters/Heroes/Human")));
        }

        /// <summary>The icon over an NPC that has something to say for a quest.</summary>
        public static GameObject QuestDialogIcon()
        {
            return Make.Prefab("QuestDialogIcon", typeof(SpriteRenderer), typeof(Animator));
        }
    }
}
