using System;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>Production at South Yobos' workshop: starting a line, speeding it up, collecting the product.</summary>
public class ProductionTests
{
    private const string Queue = "ProductionPanel/Queue/ProdQueueSlot(Clone)";

    /// <summary>
    /// Enters the world as a new guest, once the inventory holds the hero's items.
    /// </summary>
    private static GameRun Enter()
    {
        GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        Assert.True(game.WaitFor(() => InventoryTests.Loaded(game)));
        return game;
    }

    /// <summary>How many of the item the client's inventory holds, in all its stacks.</summary>
    private static int Carried(GameRun game, string item)
    {
        string guid = Resources.Load<ItemSO>("ScriptableObjects/Items/" + item).guid;
        return HeroInventory.Instance.getHeroItems().Values.Where(i => i.item_id == guid).Sum(i => i.quantity);
    }

    /// <summary>Walks onto the workshop's tile (or taps the hero there) and enters it through the prompt.</summary>
    private static void EnterWorkshop(GameRun game)
    {
        game.Do("tap 9 10");
        Assert.True(game.WaitFor("UI/EnterLocationPrompt/LocationName  \"South Yobos Workshop\""), game.Screen);
        game.Do("click Enter");
        Assert.True(game.WaitFor("ProductionPanel/Top Bar/Title  \"South Yobos Workshop\""), game.Screen);
    }

    /// <summary>Drags a line onto the queue and waits for the server's answer to show.</summary>
    private static void Start(GameRun game, string line, string shown)
    {
        game.Do($"drag Lines/{line} Queue");
        Assert.True(game.WaitFor(shown), game.Screen);
    }

    private static int ServerQueueCount(GameRun game)
    {
        lock (game.State) return game.ServerHero.ProductionQueue.Count;
    }

    [Fact]
    public void DraggingALineOntoTheQueueTakesItsIngredientsQueuesItsProductAndGivesItsExperienceButALockedLineStays()
    {
        using GameRun game = Enter();
        EnterWorkshop(game);
        Assert.Contains("Lines/ProdLineSlot(Clone)/Ingredient1/ProdLineIngredient(Clone)/Quantity  \"3 / 1\"", game.Screen);
        Assert.Contains("Lines/ProdLineSlot(Clone)/ReqLvl  \"Req Lvl: 1\"", game.Screen);

        // A new hero has no level in crafting: the helmet's line cannot be dragged.
        game.Do("drag Lines/Iron Helmet Queue");
        Engine.RunFor(0.5);
        Assert.Equal(0, ServerQueueCount(game));
        Assert.DoesNotContain(Queue, game.Screen);

        Start(game, "Health Potion", Queue + "/Info/Name  \"Health Potion\"");
        Assert.True(game.WaitFor(() => Regex.IsMatch(game.Screen, Regex.Escape(Queue) + @"/Info/Status  ""[1-3]s""")), game.Screen);
        Assert.Contains(Queue + "/GetNowWrapper/GetNow  [button] \">> 1 MM\"", game.Screen);
        Assert.Equal(2, Carried(game, "Bread"));
        Assert.Equal(5, HeroStats.Instance.GetData().experience);
        lock (game.State)
        {
            Assert.Equal(5, game.ServerHero.Experience);
            Assert.Equal(2, game.ServerHero.Items.First(i => i.ItemGuid == Resources.Load<ItemSO>("ScriptableObjects/Items/Bread").guid).Quantity);
        }
        Assert.Equal(1, ServerQueueCount(game));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void AStartIsRefusedWithTheServersMessageWhenTheIngredientsAreShortOrTheQueueIsFull()
    {
        using GameRun game = Enter();
        EnterWorkshop(game);
        Start(game, "Pickaxe", Queue + "/Info/Name  \"Pickaxe\"");
        // The line still shows the ore the hero had.
        Start(game, "Pickaxe", "UI/InfoBubble/Text  \"You don't have the ingredients.\"");

        foreach (int count in new[] { 2, 3 })
        {
            game.Do("drag Lines/Health Potion Queue");
            Assert.True(game.WaitFor(() => ServerQueueCount(game) == count && Carried(game, "Bread") == 4 - count), game.Screen);
        }
        Start(game, "Health Potion", "UI/InfoBubble/Text  \"Your production queue is full.\"");
        Assert.Equal(3, ServerQueueCount(game));
    }

    [Fact]
    public void GetNowWithoutMMIsRefusedAndWithMMAsksForTheCostAndDeliversTheProduct()
    {
        using GameRun game = Enter();
        EnterWorkshop(game);
        Start(game, "Pickaxe", Queue + "/Info/Name  \"Pickaxe\"");
        // The first experience shows its tutorial, and later popups wait for it.
        Assert.True(game.WaitFor("TutorialPopup(Clone)/Title  \"Experience\""), game.Screen);
        // Its close button is wired in Start, on the frame after it opens.
        game.Do("wait 0.1", "click OK");

        game.Do("click GetNow");
        Assert.True(game.WaitFor("UI/GenericSmallPopup(Clone)/Description  \"You need 1 MM but only have 0 MM.\""), game.Screen);
        game.Do("wait 0.1", "click OK");

        // The hero bought MM outside the game.
        lock (game.State) game.ServerHero.MM = 5;
        HeroStats.Instance.RefreshFromAPI();
        Assert.True(game.WaitFor(() => HeroStats.Instance.GetData().MM == 5));
        game.Do("click GetNow");
        Assert.True(game.WaitFor("\"Cost: 1 MM\nYou have: 5 MM\""), game.Screen);
        game.Do("click Yes");

        Assert.True(game.WaitFor(() => HeroStats.Instance.GetData().MM == 4 && Carried(game, "Pickaxe") == 2), game.Screen);
        Assert.DoesNotContain(Queue, game.Screen);
        lock (game.State)
        {
            Assert.Equal(4, game.ServerHero.MM);
            Assert.Equal(2, game.ServerHero.Items.Count(i => i.ItemGuid == Resources.Load<ItemSO>("ScriptableObjects/Items/Pickaxe").guid));
        }
        Assert.Equal(0, ServerQueueCount(game));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void AfterARestartTheQueueCountsDownTheTimeLeftAndTheReadySlotPutsTheProductInTheInventory()
    {
        using GameRun game = Enter();
        EnterWorkshop(game);
        Start(game, "Pickaxe", Queue + "/Info/Name  \"Pickaxe\"");

        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor(" at (9,10)"), game.Screen);
        // A slow restart must not use up the product's time before the panel shows it.
        lock (game.State) game.ServerHero.ProductionQueue.Single().ReadyAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 6;
        EnterWorkshop(game);
        Assert.True(game.WaitFor(Queue + "/Info/Name  \"Pickaxe\""), game.Screen);
        int left;
        lock (game.State) left = game.ServerHero.ProductionQueue.Single().SecondsLeft;
        Assert.True(left > 0, "restarted too slowly");
        Assert.True(game.WaitFor(() => Regex.IsMatch(game.Screen, Regex.Escape(Queue) + $@"/Info/Status  ""[{left}-{left + 1}]s""")), game.Screen);

        Assert.True(game.WaitFor(Queue + "/Info/Status  \"Ready!\"", 8), game.Screen);
        Assert.Contains(Queue + "/CollectWrapper/Text  \"Collect\"", game.Screen);
        game.Do("click Queue/Pickaxe");
        Assert.True(game.WaitFor(() => Carried(game, "Pickaxe") == 2), game.Screen);
        Assert.DoesNotContain(Queue, game.Screen);
        Assert.Equal(0, ServerQueueCount(game));
        Assert.Empty(game.Errors);
    }
}
