/*
 * Drives a running game through the inventory screen and checks both what the screen shows and
 * what the server hero holds afterwards. Each test starts with Enter, which joins as a fresh
 * guest, waits until the client's stacks match the server's and opens the inventory. Items turns
 * the screen text into a short "name quantity" list so that results can be compared as plain
 * strings. EnterShop walks to the shop tile and opens it, which unlocks buying and the popup's
 * Sell button. Every read or write of ServerHero is made under the lock on game.State.
 */
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The inventory, its filters and popups, the quick-use belt, the equipment and the shop.</summary>
public class InventoryTests
{
    /// <summary>
    /// The stacks a new guest carries, in slot order. Their quantities add up to 1+1+3+2+1+2 = 10,
    /// which is the "10 / 50" count the first test expects.
    /// </summary>
    private const string Carried = "Short Sword 1, Leather Armour 1, Bread 3, Health Potion 2, Pickaxe 1, Copper Ore 2";

    /// <summary>
    /// Enters the world as a new guest, once its inventory has loaded, and opens the inventory.
    /// </summary>
    internal static GameRun Enter()
    {
        // Each call starts its own game, so tests share no state and each one disposes the game it
        // gets.
        GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // The key is pressed only once the client's stacks match the server's. Opening the panel
        // earlier could show an earlier hero's stacks.
        Assert.True(game.WaitFor(() => Loaded(game)));
        game.Do("key I");
        // WaitFor's result is asserted with the screen text as the failure message, so a timeout
        // prints what was actually shown.
        Assert.True(game.WaitFor(() => Items(game) == Carried), game.Screen);
        return game;
    }

    /// <summary>
    /// The client's inventory holds the server's stacks in the server's order (an earlier hero's
    /// stacks may have the same ids and quantities in another order).
    /// </summary>
    internal static bool Loaded(GameRun game)
    {
        // Client stacks are compared with the server's by slot key, item id and quantity.
        // SequenceEqual also requires the same order, so the same stacks in another order do not
        // count as loaded.
        var items = HeroInventory.Instance.getHeroItems();
        lock (game.State)
            return items.Select(i => (i.Key, i.Value.item_id, i.Value.quantity))
                .SequenceEqual(game.ServerHero.Items.Select(i => (i.Id, i.ItemGuid, i.Quantity)));
    }

    /// <summary>The inventory's slots as the screen shows them, e.g. "Bread 3, Pickaxe 1".</summary>
    internal static string Items(GameRun game)
    {
        // Singleline lets the lazy ".*?" cross newlines, so each slot's image name is paired with
        // the nearest Quantity line after it. For example, a Bread slot showing "3" yields "Bread
        // 3". An empty inventory yields "".
        return string.Join(", ", Regex.Matches(game.Screen, @"Items/ItemSlot\(Clone\)  \[image ([^\]]+)\]\n.*?Items/ItemSlot\(Clone\)/Quantity  ""(\d+)""", RegexOptions.Singleline)
            .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));
    }

    /// <summary>Walks onto the shop's tile and enters it through the prompt.</summary>
    private static void EnterShop(GameRun game)
    {
        // The shop's tile is (4,8), which is also where the restart in the equipment test expects
        // the hero to stand.
        game.Do("tap 4 8");
        Assert.True(game.WaitFor("UI/EnterLocationPrompt/LocationName  \"South Yobos Shop\""), game.Screen);
        game.Do("click Enter");
        Assert.True(game.WaitFor("ShopPanel/Top Bar/Title  \"South Yobos Shop\""), game.Screen);
    }

    [Fact]
    public void TheInventoryShowsEachItemWithItsQuantityAndEachFilterOnlyItsKind()
    {
        using GameRun game = Enter();
        // The count is the sum of the quantities, not the number of stacks: six stacks hold 10
        // items.
        Assert.Contains("InventoryPanel/Count  \"10 / 50\"", game.Screen);

        // Each filter paired with the exact slot list it must leave shown. Precious and Produce
        // match nothing, so they must show an empty list. "All" comes last and restores the full
        // list.
        var kinds = new (string filter, string shown)[]
        {
            ("Weapon", "Short Sword 1"), ("Armour", "Leather Armour 1"), ("Consumable", "Bread 3, Health Potion 2"),
            ("Tools", "Pickaxe 1"), ("Ores", "Copper Ore 2"), ("Precious", ""), ("Produce", ""), ("All", Carried)
        };
        foreach (var (filter, shown) in kinds)
        {
            game.Do("click Filters/" + filter);
            Assert.True(game.WaitFor(() => Items(game) == shown), filter + ": " + Items(game));
        }
        // Reloaded twice at once, as for two rewards of items not carried yet, it and the belt show
        // each item once.
        HeroInventory.Instance.ReLoadHeroInventory();
        // Two reloads are started back to back, before either can finish. The test then checks
        // that the screen still shows each stack once and that belt slot 1 holds a single
        // QuickUseSlot.
        HeroInventory.Instance.ReLoadHeroInventory();
        Engine.RunFor(0.5);
        Assert.True(game.WaitFor(() => Items(game) == Carried), game.Screen);
        Assert.Single(Regex.Matches(game.Screen, @"QuickUseBelt/Slot1/QuickUseSlot\(Clone\)  "));
        game.Do("click InventoryButton");
        // Clicking the inventory button again closes the panel entirely.
        Assert.DoesNotContain("InventoryPanel", game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void ClickingAShopItemBuysOneForItsPriceAndWithoutTheGoldNothingIsSent()
    {
        using GameRun game = Enter();
        EnterShop(game);
        // Shop slots show their price: the Battle Axe costs 80 and Bread costs 4.
        Assert.Contains("ShopItemSlot(Clone)  [image Battle Axe] [button] \"80\"", game.Screen);
        Assert.Contains("ShopItemSlot(Clone)  [image Bread] [button] \"4\"", game.Screen);

        game.Do("click Wares/Battle Axe");
        Assert.True(game.WaitFor("InfoBubble/Text  \"Purchased Battle Axe...\""), game.Screen);
        // The guest starts with 100 gold, so buying the axe leaves 100 - 80 = 20. The new stack is
        // appended last, and the count rises from 10 to 11.
        Assert.True(game.WaitFor(() => Items(game) == Carried + ", Battle Axe 1"), game.Screen);
        Assert.Contains("InventoryPanel/Count  \"11 / 50\"", game.Screen);
        Assert.Contains(", gold 20", game.Screen);

        game.Do("click Wares/Battle Axe");
        // With 20 gold against a price of 80, the client refuses locally and shows both amounts.
        Assert.Contains("InfoBubble/Text  \"Not enough gold to purchase Battle Axe.\nNeed: 80 gold, Have: 20 gold.\"", game.Screen);
        Engine.RunFor(0.3);
        // The server still has 20 gold and 7 stacks (six plus the axe), which proves the refused
        // click sent no request.
        lock (game.State) Assert.Equal((20, 7), (game.ServerHero.Gold, game.ServerHero.Items.Count));

        // The server refuses what the client's count of gold allows, when the gold was spent elsewhere.
        lock (game.State) game.ServerHero.Gold = 3;
        // The server now holds 3 gold while the client still believes it has 20. The client allows
        // the 4-gold Bread, the server refuses it, and the client's displayed gold stays at 20.
        game.Do("click Wares/Bread");
        Assert.True(game.WaitFor("Couldn't purchase Bread...\nError: Not enough gold."), game.Screen);
        Assert.Contains(", gold 20", game.Screen);
    }

    [Fact]
    public void InAShopAnItemsPopupSellsOneHalfOrAllOfItAndOutsideItHasNoSellButton()
    {
        using GameRun game = Enter();
        game.Do("click Items/Bread");
        Assert.Contains("InventoryPopup(Clone)/ItemName  \"Bread\"", game.Screen);
        // Outside a shop, the item popup has no Sell button at all.
        Assert.DoesNotContain("InventoryPopup(Clone)/Sell", game.Screen);

        EnterShop(game);
        game.Do("click Items/Bread", "click InventoryPopup(Clone)/Sell");
        // The Half button of the quantity modal shows 1 for a stack of 3, because half of 3 is
        // rounded down.
        Assert.True(game.WaitFor("QuantityModal(Clone)/Half  [button] \"1\""), game.Screen);
        game.Do("click QuantityModal(Clone)/Half");
        Assert.True(game.WaitFor(() => Items(game).Contains("Bread 2")), game.Screen);
        game.Do("click Items/Bread", "click InventoryPopup(Clone)/Sell", "click QuantityModal(Clone)/All");
        Assert.True(game.WaitFor(() => Items(game) == "Short Sword 1, Leather Armour 1, Health Potion 2, Pickaxe 1, Copper Ore 2"), game.Screen);
        // Bread sells at 4: a shop pays half, 2 gold each.
        Assert.True(game.WaitFor(", gold 106"), game.Screen);
        // Once the Bread stack is gone, the count is 10 - 3 = 7.
        Assert.True(game.WaitFor("InventoryPanel/Count  \"7 / 50\""), game.Screen);
        lock (game.State) Assert.Equal(106, game.ServerHero.Gold);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void UsingFoodOrDrinkPlaysItsSoundRecoversUpToTheMaximumAndTakesOne()
    {
        using GameRun game = Enter();
        Assert.Contains("QuickUseBelt/Slot1/QuickUseSlot(Clone)  [image Bread]", game.Screen);
        Assert.Contains("QuickUseBelt/Slot2/QuickUseSlot(Clone)  [image Health Potion]", game.Screen);
        Assert.DoesNotContain("QuickUseBelt/Slot3/", game.Screen);
        // A fight has left the hero worn.
        lock (game.State) (game.ServerHero.Health, game.ServerHero.Stamina) = (50, 85);
        // The first AudioSource on the sound player is the one that should play the drinking and
        // eating clips.
        AudioSource sound = AdHocSoundPlayer.Instance.GetComponents<AudioSource>()[0];

        // A right click on a consumable uses it directly, with no popup.
        game.Do("rclick Items/Health Potion");
        Assert.True(game.WaitFor(() => sound.clip.name == "Drinking" && sound.isPlaying));
        Assert.True(game.WaitFor("InfoBubble/Text  \"Recovered 30 health\""), game.Screen);
        // The potion's 30 health on top of 50 gives 80.
        Assert.Equal(80, HeroStats.Instance.GetData().health);

        game.Do("click QuickUseBelt/Slot1/Bread");
        Assert.True(game.WaitFor("InfoBubble/Text  \"Recovered 15 stamina\""), game.Screen);
        Assert.Equal("Eating", sound.clip.name);
        // Bread's 15 stamina on top of 85 gives exactly 100.
        Assert.Equal(100, HeroStats.Instance.GetData().stamina);
        game.Do("click Items/Bread", "click InventoryPopup(Clone)/Use");
        // A belt click and a popup Use each take one Bread, so the stack goes from 3 to 1. The
        // belt slot and the inventory slot show the same count, and the potion is down from 2 to
        // 1.
        Assert.True(game.WaitFor("QuickUseBelt/Slot1/QuickUseSlot(Clone)/Quantity  \"1\""), game.Screen);
        Assert.True(game.WaitFor(() => Items(game) == "Short Sword 1, Leather Armour 1, Bread 1, Health Potion 1, Pickaxe 1, Copper Ore 2"), game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void EquippingPutsWeaponsAndArmourInTheirSlotsWhichStayAfterAReloadAndARestart()
    {
        using GameRun game = Enter();
        game.Do("click Items/Short Sword", "click InventoryPopup(Clone)/Equip");
        Assert.True(game.WaitFor("Equipment/RightHand  [image Short Sword]"), game.Screen);
        // Dragging onto an equipment slot equips the item just as the popup's Equip button does.
        // Both the sword and the armour leave the baggage list.
        game.Do("drag Items/Leather Armour Equipment/Chest");
        Assert.True(game.WaitFor(() => Items(game) == "Bread 3, Health Potion 2, Pickaxe 1, Copper Ore 2"), game.Screen);
        Assert.True(game.WaitFor("Equipment/Chest  [image Leather Armour]"), game.Screen);
        Assert.Equal("Short Sword", HeroEquipment.Instance.GetWeaponUsed().name);

        // What is not equipment stays in the baggage, however it is offered.
        game.Do("drag Items/Bread Equipment/Head");
        // EquipItem is called directly on Bread's slot, bypassing any check in the drag or the
        // popup.
        Object.FindObjectsOfType<ItemSlot>().First(slot => slot.item.name == "Bread").EquipItem();
        Engine.RunFor(0.3);
        // The server still records only two equipped items, the sword and the armour, so neither
        // attempt equipped the Bread.
        lock (game.State) Assert.Equal(2, game.ServerHero.Equipment.Count);

        // A two-handed axe takes both hands; the sword goes back to the baggage, and back in the
        // right hand the axe leaves the left.
        EnterShop(game);
        game.Do("click Wares/Battle Axe");
        Assert.True(game.WaitFor(() => Items(game).EndsWith("Battle Axe 1")), game.Screen);
        // A right click equips a weapon directly. The two-handed axe fills both hands, and the
        // sword is appended back to the end of the baggage.
        game.Do("rclick Items/Battle Axe");
        Assert.True(game.WaitFor("Equipment/LeftHand  [image Battle Axe]"), game.Screen);
        Assert.True(game.WaitFor("Equipment/RightHand  [image Battle Axe]"), game.Screen);
        Assert.True(game.WaitFor(() => Items(game).EndsWith("Short Sword 1")), game.Screen);
        game.Do("rclick Items/Short Sword");
        Assert.True(game.WaitFor("Equipment/RightHand  [image Short Sword]"), game.Screen);
        // Re-equipping the sword into the right hand also clears the left hand of the axe.
        Assert.True(game.WaitFor(() => !game.Screen.Contains("Equipment/LeftHand  [image")), game.Screen);

        // Start relaunches the client against the same server. The hero reappears at (4,8), where
        // EnterShop left it.
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor(" at (4,8)"), game.Screen);
        // The inventory is opened only after the reload, so equipment shown afterwards must have
        // come from the server.
        Assert.True(game.WaitFor(() => Loaded(game)));
        game.Do("key I");
        Assert.True(game.WaitFor("Equipment/RightHand  [image Short Sword]"), game.Screen);
        Assert.Contains("Equipment/Chest  [image Leather Armour]", game.Screen);
        Assert.Equal("Short Sword", HeroEquipment.Instance.GetWeaponUsed().name);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void AWornItemDraggedOntoTheInventoryComesOffAndElsewhereStaysOn()
    {
        using GameRun game = Enter();
        game.Do("rclick Items/Leather Armour");
        Assert.True(game.WaitFor("Equipment/Chest  [image Leather Armour]"), game.Screen);

        // Dragging worn armour onto a different equipment slot leaves it where it is.
        game.Do("drag Equipment/Chest Equipment/Head");
        Engine.RunFor(0.3);
        Assert.Contains("Equipment/Chest  [image Leather Armour]", game.Screen);
        // A request that fails leaves it on, and it still comes off once the server is back.
        game.StopServer();
        // With the server stopped, dragging the armour onto the inventory must not unequip it on
        // the client alone.
        game.Do("drag Equipment/Chest Items");
        Engine.RunFor(0.5);
        Assert.Contains("Equipment/Chest  [image Leather Armour]", game.Screen);
        game.RestartServer();
        game.Do("drag Equipment/Chest Items");
        // After the restart, the same drag succeeds and the armour returns as the last stack.
        Assert.True(game.WaitFor(() => Items(game) == "Short Sword 1, Bread 3, Health Potion 2, Pickaxe 1, Copper Ore 2, Leather Armour 1"), game.Screen);
        Assert.DoesNotContain("Equipment/Chest  [image", game.Screen);
        lock (game.State) Assert.Empty(game.ServerHero.Equipment);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void DroppingTakesTheChosenQuantityAndTheBaggageCountFollows()
    {
        using GameRun game = Enter();
        game.Do("click Items/Copper Ore", "click InventoryPopup(Clone)/Drop");
        Assert.True(game.WaitFor("QuantityModal(Clone)/Title  \"Drop items\""), game.Screen);
        // The One button drops a single item, so the count goes from 10 to 9.
        game.Do("click QuantityModal(Clone)/One");
        Assert.True(game.WaitFor("InventoryPanel/Count  \"9 / 50\""), game.Screen);
        Assert.Contains("Copper Ore 1", Items(game));

        // All drops the rest of the stack, so the count goes to 8 and Copper Ore leaves the list.
        game.Do("click Items/Copper Ore", "click InventoryPopup(Clone)/Drop", "click QuantityModal(Clone)/All");
        Assert.True(game.WaitFor("InventoryPanel/Count  \"8 / 50\""), game.Screen);
        Assert.Equal("Short Sword 1, Leather Armour 1, Bread 3, Health Potion 2, Pickaxe 1", Items(game));
        // The server must keep no stack with quantity zero, nor any stack carrying that item id.
        lock (game.State) Assert.DoesNotContain(game.ServerHero.Items, i => i.Quantity == 0 || i.ItemGuid == "4beaa664-5301-4856-8f59-d6238ce706b4");
        Assert.Empty(game.Errors);
    }
}
