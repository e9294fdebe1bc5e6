/*
 * Drives the marketplace end to end against a running game and its server. A second hero, created
 * and steered over HTTP, puts items up for sale, while the player's own client enters the
 * marketplace by walking onto its tile and then buys, lists and withdraws through clicks. Screen
 * checks go through Listings, which flattens the visible slots into one comparable string. Each
 * step is then checked against the server's state, read under the game.State lock. The gold pairs
 * asserted show both heroes starting with 100, for example 70 + 30 after one ore at 30 and 110 −
 * 10 after two Bread at 5.
 */
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The marketplace: browsing and buying, putting an item up for sale, withdrawing a listing.</summary>
public class MarketplaceTests
{
    /// <summary>
    /// Walks onto the marketplace's tile, enters it through the prompt and waits for the listings,
    /// as the player does before putting an item up for sale.
    /// </summary>
    private static void EnterMarketplace(GameRun game, string listings)
    {
        LocationTests.WalkTo(game, 6, 8);
        LocationTests.WalkTo(game, 6, 10);
        Assert.True(game.WaitFor("UI/EnterLocationPrompt/LocationName  \"South Yobos Marketplace\""), game.Screen);
        game.Do("click Enter");
        // Comparing the whole listings string, not a substring, lets the helper return only once
        // every expected slot, and no other, is on screen.
        Assert.True(game.WaitFor(() => Listings(game) == listings), game.Screen);
    }

    /// <summary>The listings as the screen shows them, e.g. "Bread 2 at 5, Copper Ore 1 at 30".</summary>
    private static string Listings(GameRun game)
    {
        // Each match spans three consecutive screen lines: the slot with its image name, then its
        // Price, then its Quantity. Group 1 is the name, group 2 the price and group 3 the
        // quantity, so a Bread slot priced 5 with quantity 2 reads "Bread 2 at 5". With no slots
        // the result is the empty string.
        return string.Join(", ", Regex.Matches(game.Screen, @"Listings/MarketItemSlot\(Clone\)  \[image ([^\]]+)\]\n[^\n]*/Price  ""(\d+)""\n[^\n]*/Quantity  ""(\d+)""")
            .Select(m => $"{m.Groups[1].Value} {m.Groups[3].Value} at {m.Groups[2].Value}"));
    }

    /// <summary>Another player, driven over HTTP: its token and its server record.</summary>
    private static (string token, Server.Hero hero) OtherHero(GameRun game)
    {
        // The guest's token comes back in data.token. The hero is then taken as the last account
        // in the server state, which holds only while nothing else registers in between.
        string token = (string)game.Post("/auth/registerGuest?raceId=2")["data"]["token"];
        lock (game.State) return (token, game.State.Accounts.Last().Hero);
    }

    /// <summary>Lists quantity of the hero's item at a price per item; answers the listing's id.</summary>
    private static int Sell(GameRun game, (string token, Server.Hero hero) seller, string item, int quantity, int price)
    {
        int stack;
        // The stack is the first of the seller's items whose catalog name matches. First throws if
        // the seller holds none, failing the test here.
        lock (game.State) stack = seller.hero.Items.First(i => game.State.Catalog.ItemByGuid(i.ItemGuid).Name == item).Id;
        // The reply's hero_item_id is the listing's own id, which later calls such as revoke take
        // as baggage_item_id.
        return (int)game.Post($"/baggage/deal?baggage_item_id={stack}&quantity={quantity}&price={price}", seller.token)["hero_item_id"];
    }

    [Fact]
    public void CategoriesAndScopeFilterTheListingsAndBuyingTakesTheGoldAddsTheItemAndShrinksTheListing()
    {
        using GameRun game = InventoryTests.Enter();
        var other = OtherHero(game);
        int ore = Sell(game, other, "Copper Ore", 2, 30);
        Sell(game, other, "Short Sword", 1, 500);
        EnterMarketplace(game, "Copper Ore 2 at 30, Short Sword 1 at 500");
        // The Bread goes up with the popup's default amount, which the next wait shows to be 1.
        game.Do("click Items/Bread", "type PutOnMarketPopup(Clone)/Price 5", "click PutOnMarketPopup(Clone)/PutOnMarket");
        Assert.True(game.WaitFor(() => Listings(game) == "Bread 1 at 5, Copper Ore 2 at 30, Short Sword 1 at 500"), game.Screen);

        // Each pair is a command and the listings it must leave; an empty string means no slot at
        // all. The category button and the scope dropdown combine. Ores under scope 1 shows
        // nothing, while Consumable under scope 1 still shows the player's Bread, because scope 1
        // keeps only the hero's own listings, as the second test also shows.
        var filters = new (string command, string shown)[]
        {
            ("click Categories/Consumable", "Bread 1 at 5"), ("select Categories/Dropdown 2", ""),
            ("click Categories/Ores", "Copper Ore 2 at 30"), ("select Categories/Dropdown 1", ""),
            ("click Categories/Consumable", "Bread 1 at 5"),
        };
        foreach (var (command, shown) in filters)
        {
            game.Do(command);
            // The failure message carries the command and what was shown, pointing to the filter
            // step that went wrong.
            Assert.True(game.WaitFor(() => Listings(game) == shown), command + ": " + Listings(game));
        }
        // Right-clicking one's own listing offers Withdraw and never Buy.
        game.Do("rclick Listings/Bread");
        Assert.Contains("MarketPopup(Clone)/Withdraw", game.Screen);
        Assert.DoesNotContain("MarketPopup(Clone)/Buy", game.Screen);

        // Scope 0 is restored first so the other hero's ore is visible again. At 2 pieces of 30
        // the total reads 60.
        game.Do("select Categories/Dropdown 0", "click Categories/Ores", "rclick Listings/Copper Ore", "slide MarketPopup(Clone)/Amount 2");
        Assert.Contains("MarketPopup(Clone)/TotalPrice  \"60\"", game.Screen);
        // Buying one of the two ores at 30 leaves "Copper Ore 1 at 30" and brings the player's
        // gold to 70 and the seller's to 130. The item count returns to 10 after the Bread listing
        // had taken one out.
        game.Do("slide MarketPopup(Clone)/Amount 1", "click MarketPopup(Clone)/Buy");
        Assert.True(game.WaitFor(() => Listings(game) == "Copper Ore 1 at 30"), game.Screen);
        Assert.True(game.WaitFor(() => InventoryTests.Items(game).EndsWith("Copper Ore 3")), game.Screen);
        Assert.Contains(", gold 70", game.Screen);
        Assert.Contains("InventoryPanel/Count  \"10 / 50\"", game.Screen);
        lock (game.State) Assert.Equal((70, 130), (game.ServerHero.Gold, other.hero.Gold));

        game.Do("click Categories/Weapon", "rclick Listings/Short Sword", "click MarketPopup(Clone)/Buy");
        // The refusal shows at once, comparing the client's 70 gold with the price of 500.
        Assert.Contains("InfoBubble/Text  \"Not enough gold to purchase Short Sword.\nNeed: 500 gold, Have: 70 gold.\"", game.Screen);
        Engine.RunFor(0.3);
        // After a short run the server still has 70 gold and a sword listing of 1, so the refused
        // purchase changed nothing there.
        lock (game.State) Assert.Equal((70, 1), (game.ServerHero.Gold, other.hero.Listings.Single(l => l.Price == 500).Quantity));

        // The server refuses what the screen still offers, once the seller has taken it back.
        game.Post($"/baggage/revoke?baggage_item_id={ore}&quantity=1", other.token);
        // The buy goes out for the last ore, which the seller has just revoked. The refusal bubble
        // appears and gold stays at 70.
        game.Do("click Categories/Ores", "rclick Listings/Copper Ore", "click MarketPopup(Clone)/Buy");
        Assert.True(game.WaitFor("InfoBubble/Text  \"This is no longer for sale.\""), game.Screen);
        Assert.Contains(", gold 70", game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void AnItemPutUpForSaleLeavesTheInventoryShowsAmongTheHerosListingsAndAnotherHeroCanBuyIt()
    {
        using GameRun game = InventoryTests.Enter();
        var other = OtherHero(game);
        Sell(game, other, "Copper Ore", 1, 9);
        EnterMarketplace(game, "Copper Ore 1 at 9");
        // Price 5 with amount 2 shows a total of 10 before anything is listed.
        game.Do("click Items/Bread", "type PutOnMarketPopup(Clone)/Price 5", "slide PutOnMarketPopup(Clone)/Amount 2");
        Assert.Contains("PutOnMarketPopup(Clone)/TotalPrice  \"10\"", game.Screen);
        game.Do("click PutOnMarketPopup(Clone)/PutOnMarket");
        Assert.True(game.WaitFor(() => Listings(game) == "Bread 2 at 5, Copper Ore 1 at 9"), game.Screen);
        // The player held 3 Bread, so 1 stays, and the item count drops from 10 to 8.
        Assert.Contains("Bread 1", InventoryTests.Items(game));
        Assert.Contains("InventoryPanel/Count  \"8 / 50\"", game.Screen);
        game.Do("select Categories/Dropdown 1");
        Assert.Equal("Bread 2 at 5", Listings(game));

        // The other hero reads the whole marketplace over HTTP and picks the player's listing by
        // hero_id. Single fails unless there is exactly one.
        var mine = game.Get("/baggage/show?origin=marketplace", other.token).Single(l => (int)l["hero_id"] == game.ServerHero.Id);
        Assert.Equal((2, 5), ((int)mine["quantity"], (int)mine["price"]));
        int listing = (int)mine["hero_item_id"];
        // Buying both pieces moves 10 gold: the player goes to 110 and the buyer to 90.
        Assert.True((bool)game.Post($"/baggage/buy?baggage_item_id={listing}&quantity=2", other.token)["success"]);
        lock (game.State) Assert.Equal((110, 90), (game.ServerHero.Gold, other.hero.Gold));

        // With the panel closed the hero still stands in the marketplace: the item goes up for sale all the same.
        game.Do("click MarketplacePanel/Top Bar/CloseButton", "click Items/Copper Ore", "click PutOnMarketPopup(Clone)/PutOnMarket");
        Assert.True(game.WaitFor("InventoryPanel/Count  \"7 / 50\""), game.Screen);
        // The count falls from 8 to 7 as the ore is listed. The fully bought Bread listing is gone
        // from the server, leaving only the ore.
        lock (game.State) Assert.Equal("Copper Ore 1", string.Join(", ", game.ServerHero.Listings.Select(l => game.State.Catalog.ItemByGuid(l.ItemGuid).Name + " " + l.Quantity)));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void WithdrawingReturnsTheAmountToTheInventoryAndTheListingShrinksOrGoes()
    {
        using GameRun game = InventoryTests.Enter();
        Sell(game, OtherHero(game), "Bread", 2, 3);
        EnterMarketplace(game, "Bread 2 at 3");
        // Three Bread at 4 are listed beside the other hero's two at 3.
        game.Do("click Items/Bread", "type PutOnMarketPopup(Clone)/Price 4", "slide PutOnMarketPopup(Clone)/Amount 3", "click PutOnMarketPopup(Clone)/PutOnMarket");
        Assert.True(game.WaitFor(() => Listings(game) == "Bread 3 at 4, Bread 2 at 3"), game.Screen);

        // Scope 1 leaves only the player's listing, so the right-click lands on it rather than on
        // the other hero's Bread. Withdrawing 2 of the 3 leaves one listed.
        game.Do("select Categories/Dropdown 1", "rclick Listings/Bread", "slide MarketPopup(Clone)/Amount 2", "click MarketPopup(Clone)/Withdraw");
        Assert.True(game.WaitFor(() => Listings(game) == "Bread 1 at 4"), game.Screen);
        Assert.True(game.WaitFor(() => InventoryTests.Items(game).Contains("Bread 2")), game.Screen);
        // The second withdrawal takes the last piece, so the listing disappears and the inventory
        // holds all 3 again.
        game.Do("rclick Listings/Bread", "click MarketPopup(Clone)/Withdraw");
        Assert.True(game.WaitFor(() => InventoryTests.Items(game).Contains("Bread 3")), game.Screen);
        Assert.Equal("", Listings(game));
        Assert.Contains("InventoryPanel/Count  \"10 / 50\"", game.Screen);
        // On the server no listing is left, and the three pieces sit in one stack of 3.
        lock (game.State) Assert.Equal((0, 3), (game.ServerHero.Listings.Count, game.ServerHero.Items.Single(i => i.Quantity == 3).Quantity));
        Assert.Empty(game.Errors);
    }
}
