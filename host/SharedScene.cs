/*
 * Builds the whole Shared scene: a tagged UI canvas with its managers, the player hero with a
 * camera child, and the NPC, mine, other-heroes and quest controllers. It also builds the
 * equipment slots, then calls the partial builders for the rest. Objects are made before the
 * components that reference them, and later builders find earlier objects by name on the same
 * canvas, so the order of calls matters. PopupManager is added here and is reached again through
 * the canvas by BuildMenus.
 */
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The Shared scene, loaded over every world: the hero with the camera that follows it, the
    /// controllers of other heroes, NPCs, mining, quests and equipment, and the HUD they report to.
    /// </summary>
    public static partial class SharedScene
    {
        public static void Build()
        {
            // The root canvas has no parent, and every HUD object below is made as its child.
            Transform ui = Make.Ui("UI", null, typeof(Canvas)).transform;
            ui.tag = "UI";
            PopupManager popups = ui.gameObject.AddComponent<PopupManager>();

            InfoBubble bubble = Make.Panel("InfoBubble", ui).gameObject.AddComponent<InfoBubble>();
            Make.Text("Text", bubble.transform);
            GameObject worldNameWrapper = Make.Panel("WorldName", ui, true).gameObject;
            UIWorldName worldName = Make.Set(worldNameWrapper.AddComponent<UIWorldName>(),
                ("_worldNameText", Make.Text("Text", worldNameWrapper.transform)), ("_worldNameWrapper", worldNameWrapper));
            // UIManager holds the info bubble and the world name label made just above.
            Make.Set(ui.gameObject.AddComponent<UIManager>(), ("_infoBubble", bubble), ("_worldNameUI", worldName));

            GameObject reconnecting = Make.Ui("Reconnecting", ui);
            Make.Set(ui.gameObject.AddComponent<WebSocketStatusUI>(),
                ("reconnectingPanel", reconnecting), ("statusText", Make.Text("Text", reconnecting.transform)));

            GameObject actionMenuPanel = Make.Panel("ActionMenu", ui).gameObject;
            ActionMenu actionMenu = Make.Set(actionMenuPanel.AddComponent<ActionMenu>(),
                ("_heroText", Make.Text("Text", actionMenuPanel.transform)),
                ("_attackButton", Make.Button("Attack", actionMenuPanel.transform, "Attack")));
            // Hidden by deactivation, so it starts inactive: its Awake runs on the first Show.
            GameObject promptPanel = Make.Ui("EnterLocationPrompt", ui, typeof(Image));
            promptPanel.SetActive(false);
            EnterLocationPromptCtrl prompt = Make.Set(promptPanel.AddComponent<EnterLocationPromptCtrl>(),
                ("_enterButton", Make.Button("Enter", promptPanel.transform, "Enter")),
                ("_locationName", Make.Text("LocationName", promptPanel.transform)));

            // The hero carries movement, a collider and its own AudioSource; its Hero component is
            // added later, once the controllers it references exist.
            GameObject hero = Make.Obj("Hero", null, typeof(AudioSource), typeof(BoxCollider2D), typeof(WebSocketsMapMovement));
            hero.tag = "Player";
            Make.Obj("Main Camera", hero.transform, typeof(Camera), typeof(AudioListener)).tag = "MainCamera";
            Camera camera = hero.GetComponentInChildren<Camera>();
            // At z = -10 relative to the hero, the camera sits in front of the 2D plane it
            // follows, since Unity cameras look along +z.
            camera.transform.localPosition = new Vector3(0, 0, -10);

            NPCCtrl npcs = Make.Obj("NPCs", null, typeof(NPCCtrl)).GetComponent<NPCCtrl>();
            MineCtrl mines = Make.Set(Make.Obj("MineCtrl", null, typeof(MineCtrl)).GetComponent<MineCtrl>(), ("_popupManager", popups));
            // Hero receives the mine and NPC controllers, the action menu, the popup manager and
            // the location prompt, all built above.
            Hero heroCtrl = Make.Set(hero.AddComponent<Hero>(),
                ("_mineCtrl", mines), ("_NPCCtrl", npcs), ("_actionMenu", actionMenu),
                ("_popupManager", popups), ("_enterLocationPrompt", prompt));
            BuildHeroArt(heroCtrl);
            BuildFights(ui, npcs);

            // A prefab for other players' heroes with a name label; HeroesCtrl also gets the local
            // hero as _myHero.
            HeroDynamic otherHero = Make.Prefab("OtherHero", typeof(HeroDynamic), typeof(BoxCollider2D)).GetComponent<HeroDynamic>();
            Make.Set(otherHero, ("heroName", Make.Text("Name", otherHero.transform)));
            Make.Set(Make.Obj("OtherHeroes", null, typeof(HeroesCtrl)).GetComponent<HeroesCtrl>(),
                ("_myHero", heroCtrl), ("_heroDynamicPrefab", otherHero));

            GameObject overlay = Make.Panel("QuestDialogOverlay", ui).gameObject;
            overlay.tag = "overlay";
            Make.Set(overlay.AddComponent<QuestDialogOverlay>(), ("closeButton", Make.Button("Close", overlay.transform, "Close")));
            GameObject tracked = Make.Ui("TrackedQuest", ui);
            // QuestTracker gets the TrackedQuest panel with its Title and Step texts; InitQuests
            // sits on the same object.
            QuestTracker quests = Make.Set(Make.Obj("Quests", null, typeof(QuestTracker), typeof(InitQuests)).GetComponent<QuestTracker>(),
                ("_popupManager", popups), ("activeQuestWrapper", tracked),
                ("activeQuestTitle", Make.Text("Title", tracked.transform)), ("activeQuestStepInfo", Make.Text("Step", tracked.transform)));

            // One slot per placement, named after it, as EquipmentCtrl finds them by name.
            EquipmentCtrl equipment = Make.Ui("Equipment", ui).AddComponent<EquipmentCtrl>();
            // Every EquipmentPlacement value gets a slot tagged EquipmentSlot and named by
            // ToString, so renaming an enum value renames its slot.
            foreach (EquipmentPlacement placement in System.Enum.GetValues(typeof(EquipmentPlacement)))
            {
                GameObject slot = Make.Ui(placement.ToString(), equipment.transform, typeof(Image), typeof(CanvasGroup), typeof(EquipmentItem));
                slot.tag = "EquipmentSlot";
            }
            // Each of these eight names must be an EquipmentPlacement value, or Find returns null
            // and .gameObject throws; each slot is stored in the field "eqSlot" plus its name, for
            // example eqSlotRightHand.
            foreach (string slot in new[] { "RightHand", "LeftHand", "Chest", "Head", "Shoulders", "Shins", "Feet", "Palms" })
                Engine.SetField(equipment, "eqSlot" + slot, equipment.transform.Find(slot).gameObject);
            // BuildMenus must stay before BuildInventory and BuildMarketplace, which look up
            // UIMenu and InventoryPanel by name, and BuildInventory moves the Equipment made above
            // into its panel.
            BuildMenus(ui, heroCtrl, actionMenu);
            BuildWorldAround(ui, hero.transform);
            AddLocationPanels(ui);
            BuildInventory(ui);
            BuildMarketplace(ui);
            BuildProduction(ui);
            BuildMining(ui, mines, popups);
            BuildQuests(ui, quests);
        }
    }
}
