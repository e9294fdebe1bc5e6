using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class SharedScene
    {
        /// <summary>
        /// Mining: the ore prefab and the pickaxe swing that MineCtrl uses, the mine status panel, the
        /// spot mine panel and the icon that flies to the inventory. Built after the hero, whose Start
        /// finds the spot mine panel by tag before it hides itself in its own.
        /// </summary>
        private static void BuildMining(Transform ui, MineCtrl mines, PopupManager popups)
        {
            GameObject ore = Make.Prefab("Ore", typeof(Ore), typeof(BoxCollider2D));
            Make.Set(ore.GetComponent<Ore>(), ("_spriteRenderer", Make.Obj("Sprite", ore.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()));
            GameObject pickaxe = Make.Ui("PickaxeCanvas", ui, typeof(Canvas), typeof(MiningPickaxeAnimator));
            Make.Set(pickaxe.GetComponent<MiningPickaxeAnimator>(), ("worldCanvas", pickaxe.GetComponent<Canvas>()), ("pickaxeSprite", Make.Art<Sprite>("Pickaxe")));
            Make.Set(mines, ("_orePrefab", ore.GetComponent<Ore>()), ("_pickaxeAnimator", pickaxe.GetComponent<MiningPickaxeAnimator>()));
            Make.Set(Make.Ui("InventoryFlyFx", ui, typeof(InventoryFlyFxSpawner)).GetComponent<InventoryFlyFxSpawner>(),
                ("uiCanvas", ui.GetComponent<Canvas>()), ("inventoryTarget", (RectTransform)ui.Find("UIMenu/InventoryButton")));

            CanvasGroup status = Make.Panel("MineStatus", ui);
            Transform s = status.transform;
            CanvasGroup durability = Make.Panel("ToolDurability", s);
            CanvasGroup occupation = Make.Panel("Occupation", s);
            CanvasGroup progress = Make.Panel("Progress", s);
            CanvasGroup collected = Make.Panel("AllCollected", s);
            Button learn = Make.Button("Learn", s, "");
            TextMeshProUGUI notEnoughWP = Make.Text("NotEnoughWP", s);
            Hidden(notEnoughWP.gameObject);
            Make.Set(status.gameObject.AddComponent<UIMineStatus>(), ("_UIMenu", ui.Find("UIMenu").GetComponent<UIMenu>()),
                ("_mineStatusWrapper", status.gameObject), ("_mineTitle", Make.Text("Title", s)),
                ("_toolImage", Make.Ui("Tool", s, typeof(Image)).GetComponent<Image>()), ("_toolQuantity", Make.Text("ToolQuantity", s)),
                ("_toolDurabilityBarWrapper", durability.gameObject), ("_toolDurability", Bar(durability)),
                ("_toolDurabilityText", Make.Text("Text", durability.transform)),
                ("_occupationProgressBarWrapper", occupation.gameObject), ("_occupationExp", Bar(occupation)),
                ("_occupationExpText", Make.Text("Text", occupation.transform)),
                ("_progressBarWrapper", progress.gameObject), ("_collected", Bar(progress)), ("_collectedText", Make.Text("Text", progress.transform)),
                ("_allCollectedWrapper", collected.gameObject), ("_newAvailableInText", Make.Text("NewAvailableIn", collected.transform)),
                ("_regenerateOresForMMButton", Hidden(Make.Button("RegenerateOresForMM", collected.transform, "Regenerate now for MM").gameObject)),
                ("_regenerateOresButton", Hidden(Make.Button("RegenerateOres", collected.transform, "Regenerate").gameObject)),
                ("_learnButton", Hidden(learn.gameObject)), ("_learnButtonText", learn.transform.Find("Text").GetComponent<TextMeshProUGUI>()),
                ("_notEnoughWPText", notEnoughWP), ("_mineCtrl", mines), ("_popupManager", popups));

            // SpotMineCtrl shows it while the hero stands on a spot mine; the button is wired in the scene.
            GameObject spot = Make.Ui("SpotMinePanel", ui, typeof(Image));
            spot.tag = "SpotMineUIWrapper";
            SpotMineCtrl spotMine = spot.AddComponent<SpotMineCtrl>();
            Make.Button("MineButton", spot.transform, "Mine ore").onClick.AddListener(spotMine.MineOre);
        }

        private static Image Bar(CanvasGroup wrapper)
        {
            return Make.Ui("Bar", wrapper.transform, typeof(Image)).GetComponent<Image>();
        }

        /// <summary>A part of the status that the panel shows and hides through its own CanvasGroup; hidden at first.</summary>
        private static Transform Hidden(GameObject part)
        {
            UIHelper.Hide(part.AddComponent<CanvasGroup>());
            return part.transform;
        }
    }
}
