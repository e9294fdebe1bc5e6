/*
 * Drives the game client against a live server through GameRun, by clicking, tapping and walking
 * on screen text, to check the quest flow from the offer to the reward and the quest panel. Small
 * helpers chain into the longer scripts. Enter brings a guest in with its inventory. TakeTheLedger
 * and AskAtTheBank replay the first steps of one quest. Talk and Close move dialog lines and
 * popups on in the order they appear. Progress reads the server's record of a quest under a lock
 * on game.State. Each test checks the client's screen text and the server's state side by side,
 * and several restart the client or the server midway to see what is kept.
 */
using System;
using System.Linq;
using Server;
using UnityEngine;
using Xunit;

/// <summary>
/// Quests: taking one from its NPC, each kind of step up to the reward, the quest panel and the
/// tracked quest, and a quest restored at its step after a restart.
/// </summary>
public class QuestTests
{
    /// <summary>
    /// Quest ids, compared with QuestId in the server's quest list and with the tracked id kept in
    /// PlayerPrefs.
    /// </summary>
    private const string Ledger = "edab22ad-044c-4c7f-8758-4e360bf1eff3";
    private const string Stove = "61ed5f28-3cc7-482e-a281-11738d928726";
    /// <summary>
    /// Guid of the mine asset, used as the key of the server hero's Mines entry that is set up
    /// before the ore step.
    /// </summary>
    private static readonly string CopperPit = Resources.Load<MineSO>("ScriptableObjects/Locations/Mines/Copper Pit").guid;

    /// <summary>
    /// Enters the world as a new guest, with its inventory loaded.
    /// </summary>
    private static GameRun Enter()
    {
        GameRun game = new GameRun();
        game.EnterWorldAsGuest();
        // Waiting here keeps later inventory counts from reading an inventory that is not yet
        // loaded.
        Assert.True(game.WaitFor(() => InventoryTests.Loaded(game)));
        return game;
    }

    /// <summary>
    /// Looks an item asset up by name and returns its guid, the id by which both the client
    /// inventory and the server items are compared.
    /// </summary>
    private static string Item(string name) => Resources.Load<ItemSO>("ScriptableObjects/Items/" + name).guid;

    /// <summary>
    /// Waits for the popup with that title and closes it with its OK, once it has started (its
    /// button listens from then on).
    /// </summary>
    private static void Close(GameRun game, string title)
    {
        // Matches any popup clone by its title text. The screen text is passed as the message, so
        // a failed wait shows what was on screen.
        Assert.True(game.WaitFor($"(Clone)/Title  \"{title}\""), game.Screen);
        // "wait 0" comes before the click so the popup has started and its OK is listening when
        // clicked.
        game.Do("wait 0", "click OK");
        // Waiting until the title is gone means the next wait on screen text starts from a screen
        // without this popup.
        Assert.True(game.WaitFor(() => !game.Screen.Contains($"(Clone)/Title  \"{title}\"")), game.Screen);
    }

    /// <summary>Waits for each line of a dialog in turn and moves it on with a click on the overlay.</summary>
    private static void Talk(GameRun game, params string[] lines)
    {
        foreach (string line in lines)
        {
            // A "<me>" in a line stands for the hero's name with the same closing tag the NPC
            // lines carry, so one string form matches the hero's own lines too.
            Assert.True(game.WaitFor(line.Replace("<me>", HeroStats.Instance.GetName() + ":</color> ")), game.Screen);
            game.Do("click QuestDialogOverlay");
        }
    }

    /// <summary>
    /// Talks to Elder Maren, next to her, and takes The Lost Ledger; the first quest taken shows
    /// how to follow its marker.
    /// </summary>
    private static void TakeTheLedger(GameRun game, bool firstQuest = true)
    {
        // (6,3) is the tile next to her marker at (7,3), and arriving there opens her dialog.
        LocationTests.WalkTo(game, 6, 3);
        Talk(game, "Elder Maren:</color> Welcome to South Yobos", "<me>Good day.", "Elder Maren:</color> The village ledger is gone",
            "Elder Maren:</color> The bank clerk was the last to see it.");
        Accept(game, "The Lost Ledger");
        // Only the first quest taken in a run shows the "Follow the marker" popup, so a later
        // taking passes false and waits for no such popup.
        if (firstQuest) Close(game, "Follow the marker");
    }

    /// <summary>Answers Yes to the question of taking the quest.</summary>
    private static void Accept(GameRun game, string title)
    {
        Assert.True(game.WaitFor($"YesNoModal(Clone)/Title  \"New Quest: {title}\""), game.Screen);
        game.Do("click Yes");
    }

    /// <summary>Walks to the bank the first step leads to and hears the clerk.</summary>
    private static void AskAtTheBank(GameRun game)
    {
        LocationTests.WalkTo(game, 6, 6);
        Talk(game, "Bank Clerk:</color> The ledger? A boy ran off", "<me>Then I will look by the well.");
        // The step popup comes before the experience popup, and each is closed in that order.
        Close(game, "The Lost Ledger\nStep 2");
        Close(game, "Experience");
    }

    private static Server.QuestProgress Progress(GameRun game, string questId)
    {
        // The lock keeps the server from changing the quest list while it is searched. A quest
        // never taken gives null.
        lock (game.State) return game.ServerHero.Quests.FirstOrDefault(q => q.QuestId == questId);
    }

    [Fact]
    public void TheQuestNPCsDialogAsksToTakeTheQuestAndYesTakesItWhereNoLeavesIt()
    {
        using GameRun game = Enter();
        // Before any quest is taken, the only marker is over the NPC who offers one, and nothing
        // is tracked.
        Assert.Contains("quest marker over Elder Maren at (7,3)", game.Screen);
        Assert.DoesNotContain("TrackedQuest", game.Screen);

        LocationTests.WalkTo(game, 6, 3);
        Assert.True(game.WaitFor("Elder Maren:</color> Welcome to South Yobos"), game.Screen);
        // Here the first line is moved on by a click on the info bubble rather than the overlay,
        // and the rest of the dialog still follows.
        game.Do("click InfoBubble");
        Talk(game, "<me>Good day.", "Elder Maren:</color> The village ledger is gone", "Elder Maren:</color> The bank clerk");
        Assert.True(game.WaitFor("YesNoModal(Clone)/Description  \"Elder Maren has lost the village ledger."), game.Screen);
        // Declining closes the dialog and leaves no quest record on the server and nothing
        // tracked.
        game.Do("click No");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("QuestDialogOverlay")), game.Screen);
        Assert.Null(Progress(game, Ledger));
        Assert.DoesNotContain("TrackedQuest", game.Screen);

        // Walking off to (6,5) first means TakeTheLedger's walk back to (6,3) arrives next to her
        // again and opens the dialog anew.
        LocationTests.WalkTo(game, 6, 5);
        TakeTheLedger(game);
        // The quest reaches step 1 on the server once Yes has been sent.
        Assert.True(game.WaitFor(() => Progress(game, Ledger)?.Step == 1), game.Screen);
        string screen = game.Screen;
        Assert.Contains("UI/TrackedQuest/Title  \"The Lost Ledger\"", screen);
        Assert.Contains("UI/TrackedQuest/Step  \"Step 1/3: Ask at the South Yobos Bank\"", screen);
        Assert.Contains("quest marker over South Yobos Bank at (6,6)", screen);
        Assert.DoesNotContain("quest marker over Elder Maren", screen);
        // The marker over the bank is also shown on the minimap. The panel test expects the same
        // position after tracking this quest.
        Assert.Contains("minimap quest marker at (-12.19,-2.19)", screen);
        // The tracked quest is kept in PlayerPrefs under TrackedQuestID.
        Assert.Equal(Ledger, PlayerPrefs.GetString("TrackedQuestID"));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void EachStepMovesOnWithItsRewardAndTheLastCompletesTheQuest()
    {
        using GameRun game = Enter();
        TakeTheLedger(game);

        AskAtTheBank(game);
        Assert.True(game.WaitFor("UI/TrackedQuest/Step  \"Step 2/3: Find the ledger by the old well\""), game.Screen);
        // The bank step's reward shows in the hero line. On the server it appears as gold 110 and
        // experience 20, with the quest at step 2.
        Assert.Contains(", gold 110", game.Screen);
        Assert.Contains("quest item Village Ledger at (11,11)", game.Screen);
        lock (game.State) Assert.Equal((2, 110, 20), (Progress(game, Ledger).Step, game.ServerHero.Gold, game.ServerHero.Experience));

        // Two legs, passing through (10,9), reach the ledger at (11,11). Arriving on it opens the
        // hero's pickup line.
        LocationTests.WalkTo(game, 10, 9);
        LocationTests.WalkTo(game, 11, 11);
        Talk(game, "<me>Here it is, a little wet but whole.");
        Close(game, "The Lost Ledger\nStep 3");
        Assert.True(game.WaitFor("Step 3/3: Bring the ledger and 4 Bread to Elder Maren"), game.Screen);
        // Picking the ledger up removes it from the map.
        Assert.DoesNotContain("quest item", game.Screen);
        // The pickup step leaves the hero with three Health Potions.
        Assert.True(game.WaitFor(() => HeroInventory.Instance.GetItemQuantityByItemId(Item("Health Potion")) == 3), game.Screen);

        // Three Bread are not enough: nothing is taken and the step stays.
        LocationTests.WalkTo(game, 9, 7);
        LocationTests.WalkTo(game, 7, 4);
        Talk(game, "Elder Maren:</color> My ledger! But the feast needs more bread.", "Elder Maren:</color> Bring me 4 Bread, please.");
        Assert.True(game.WaitFor("GenericSmallPopup(Clone)/Description  \"You need 4 Bread.\nYou have 3.\""), game.Screen);
        Close(game, "The Lost Ledger");
        // The server still has 3 Bread for the hero and the quest at step 3, so the failed check
        // took nothing.
        lock (game.State) Assert.Equal((3, 3), (Progress(game, Ledger).Step, game.ServerHero.Items.Single(i => i.ItemGuid == Item("Bread")).Quantity));

        LocationTests.WalkTo(game, 4, 8);
        Assert.True(game.WaitFor("UI/EnterLocationPrompt/LocationName  \"South Yobos Shop\""), game.Screen);
        game.Do("click Enter");
        Assert.True(game.WaitFor("ShopPanel/Top Bar/Title  \"South Yobos Shop\""), game.Screen);
        // One Bread bought in the shop makes up the 4 the step asks for.
        game.Do("click Wares/Bread");
        Assert.True(game.WaitFor(() => HeroInventory.Instance.GetItemQuantityByItemId(Item("Bread")) == 4), game.Screen);
        LocationTests.WalkTo(game, 7, 4);
        Talk(game, "Elder Maren:</color> My ledger! And bread for the feast, too.", "<me>The clerk sends his regards.");
        // The completion popup lists the reward with the helmet's image, and the items change
        // before OK is clicked.
        Assert.True(game.WaitFor("QuestCompletePopup(Clone)/Rewards  \"The Lost Ledger\n\nRewards:\n50 XP\n25 Gold\nIron Helmet\""), game.Screen);
        Assert.Contains("[image Iron Helmet]", game.Screen);
        Assert.True(game.WaitFor(() => HeroInventory.Instance.GetItemQuantityByItemId(Item("Bread")) == 0
            && HeroInventory.Instance.GetItemQuantityByItemId(Item("Iron Helmet")) == 1));
        game.Do("click OK");
        // 131 is the 110 from the bank step plus the 25 gold reward, less what the Bread cost in
        // the shop.
        Assert.True(game.WaitFor(", gold 131"), game.Screen);
        Assert.DoesNotContain("TrackedQuest", game.Screen);
        lock (game.State)
        {
            Assert.Equal("completed", Progress(game, Ledger).Status);
            Assert.Equal((131, 80), (game.ServerHero.Gold, game.ServerHero.Experience));
            // Handing over all 4 Bread removes the Bread entry from the server hero's items rather
            // than leaving it at zero.
            Assert.DoesNotContain(game.ServerHero.Items, i => i.ItemGuid == Item("Bread"));
            Assert.Contains(game.ServerHero.Items, i => i.ItemGuid == Item("Iron Helmet"));
        }

        // Q opens the quest panel, whose Completed tab lists the quest with its reward.
        game.Do("key Q", "click Completed");
        Assert.True(game.WaitFor("QuestRow(Clone)/Progress  \"Reward: 50 XP - 25 Gold - Iron Helmet\""), game.Screen);
        Assert.Contains("QuestRow(Clone)/Title  \"The Lost Ledger\"", game.Screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void AClosedDialogShowsNoMoreOfItsLines()
    {
        using GameRun game = Enter();
        LocationTests.WalkTo(game, 6, 3);
        Assert.True(game.WaitFor("Elder Maren:</color> Welcome to South Yobos"), game.Screen);
        // The close button ends the dialog before its later lines are shown.
        game.Do("click QuestDialogOverlay/Close");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("QuestDialogOverlay")), game.Screen);

        // A later bubble clicked away is not followed by the closed dialog's next line.
        game.Do("key F5");
        // F5's debug message arrives in the same info bubble that a dialog line can use.
        Assert.True(game.WaitFor("UI/InfoBubble/Text  \"Debug: Day mode enabled (F5)\""), game.Screen);
        game.Do("click InfoBubble");
        // Clicking that bubble away must not bring back the closed dialog's next line, "Good
        // day.", within the short wait.
        Assert.False(game.WaitFor("Good day.", 1), game.Screen);
    }

    [Fact]
    public void ALedgerPickedUpWhileTheServerIsDownIsPickedUpAgainAndAClosedDialogStillTakesIt()
    {
        using GameRun game = Enter();
        TakeTheLedger(game);
        AskAtTheBank(game);
        LocationTests.WalkTo(game, 10, 9);
        LocationTests.WalkTo(game, 11, 11);
        Talk(game, "<me>Here it is, a little wet but whole.");
        // Waiting for the step 3 popup and for the pickup line to go shows the pickup was shown
        // before the server goes down.
        Assert.True(game.WaitFor("(Clone)/Title  \"The Lost Ledger\nStep 3\""), game.Screen);
        Assert.True(game.WaitFor(() => !game.Screen.Contains("Here it is")), game.Screen);

        // The OK is clicked while the server is down. The following wait finds the pickup line
        // back on screen, so the pickup is to be done again.
        game.StopServer();
        game.Do("wait 0", "click OK");
        Assert.True(game.WaitFor("Here it is, a little wet but whole."), game.Screen);
        game.RestartServer();
        // The restarted server still has the quest at step 2, so the pickup never counted.
        lock (game.State) Assert.Equal(2, Progress(game, Ledger).Step);

        // Closing the dialog with its close button still picks the ledger up, and the quest moves
        // to step 3.
        game.Do("click QuestDialogOverlay/Close");
        Assert.True(game.WaitFor("UI/TrackedQuest/Step  \"Step 3/3: Bring the ledger and 4 Bread to Elder Maren\""), game.Screen);
        Assert.DoesNotContain("quest item", game.Screen);
        lock (game.State) Assert.Equal(3, Progress(game, Ledger).Step);
    }

    [Fact]
    public void KillsAndMinedOresCountTowardsTheirStepsAndTheCountIsBackAfterARestart()
    {
        using GameRun game = new GameRun();
        // Two rats came to the hermit's door, the hero grew strong elsewhere, and the ores the
        // Copper Pit was drawn with are copper.
        lock (game.State)
        {
            // This is set up before the hero enters: the start world's NPCs are replaced by two
            // rats, at (1,8) and (3,8).
            game.State.NpcsIn(GameState.StartWorld).Clear();
            foreach (int x in new[] { 1, 3 })
            {
                // NextMoveAt at DateTime.MaxValue keeps each rat on its tile, so the taps below
                // hit them.
                game.State.NpcsIn(GameState.StartWorld).Add(new Npc
                {
                    Id = "rat" + x, Type = game.State.Catalog.NpcTypes.Values.First(t => t.Name == "Rat"),
                    World = GameState.StartWorld, X = x, Y = 8, NextMoveAt = DateTime.MaxValue
                });
            }
        }
        game.EnterWorldAsGuest();
        lock (game.State)
        {
            // Level 10 and a mine with two copper ore spots, at (18,14) and (19,14), are put on
            // the server hero after entering and before the hermit is reached.
            game.ServerHero.Level = 10;
            game.ServerHero.Mines[CopperPit] = new MineState
            {
                Total = 3, Ores = { new OreSpot { ItemGuid = Item("Copper Ore"), X = 18, Y = 14 }, new OreSpot { ItemGuid = Item("Copper Ore"), X = 19, Y = 14 } }
            };
        }
        Assert.Contains("quest marker over Hermit Oswin at (2,9)", game.Screen);
        LocationTests.WalkTo(game, 2, 8);
        Talk(game, "Hermit Oswin:</color> Hm?", "<me>I heard", "Hermit Oswin:</color> Rats ate my stores", "Hermit Oswin:</color> Chase the rats off");
        Accept(game, "The Hermit's Stove");
        Close(game, "Follow the marker");
        Assert.True(game.WaitFor("UI/TrackedQuest/Step  \"Step 1/3: Kill Rat (0/2)\""), game.Screen);
        Assert.Contains("minimap quest arrow at", game.Screen);

        // Tapping the rat at (1,8) kills it. The server counts it in ObjectiveProgress, which
        // reads "[1]" for one of two.
        game.Do("tap 1 8");
        Assert.True(game.WaitFor("UI/TrackedQuest/Step  \"Step 1/3: Kill Rat (1/2)\""), game.Screen);
        Assert.True(game.WaitFor(() => Progress(game, Stove).ObjectiveProgress == "[1]"), game.Screen);
        // Start and a click on Play bring the client back up against the same server. The kill
        // count and the arrow return from the server.
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor("UI/TrackedQuest/Step  \"Step 1/3: Kill Rat (1/2)\""), game.Screen);
        Assert.True(game.WaitFor("minimap quest arrow at"), game.Screen);

        // The second kill ends step 1, and the popup names step 2's goal.
        game.Do("tap 3 8");
        Assert.True(game.WaitFor("GenericSmallPopup(Clone)/Description  \"Mine 2 Copper Ore at the Copper Pit\""), game.Screen);
        Close(game, "The Hermit's Stove\nStep 2");
        Assert.True(game.WaitFor("UI/TrackedQuest/Step  \"Step 2/3: Gather Copper Ore (0/2)\""), game.Screen);
        Assert.Contains("quest marker over Copper Pit at (19,15)", game.Screen);
        lock (game.State) Assert.Equal(2, Progress(game, Stove).Step);

        LocationTests.WalkTo(game, 9, 12);
        LocationTests.WalkTo(game, 17, 13);
        // Each ore mined raises the count by one: at x 18 it reads 1/2 and at x 19 it reads 2/2,
        // hence x - 17.
        foreach (int x in new[] { 18, 19 })
        {
            LocationTests.WalkTo(game, x, 14);
            Assert.True(game.WaitFor($"ore Copper Ore at ({x},14)"), game.Screen);
            game.Do($"tap {x} 14");
            Assert.True(game.WaitFor($"Gather Copper Ore ({x - 17}/2)"), game.Screen);
        }
        Assert.True(game.WaitFor("GenericSmallPopup(Clone)/Description  \"Bring 3 Copper Ore to Oswin\""), game.Screen);
        Close(game, "The Hermit's Stove\nStep 3");
        Assert.True(game.WaitFor("quest marker over Hermit Oswin at (2,9)"), game.Screen);
        // After step 2 the quest is at step 3, and the server hero's gold is 105.
        lock (game.State) Assert.Equal((3, 105), (Progress(game, Stove).Step, game.ServerHero.Gold));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void ThePanelListsTheQuestsAndTheTrackedOneStaysTrackedAfterARestart()
    {
        using GameRun game = Enter();
        LocationTests.WalkTo(game, 2, 8);
        Talk(game, "Hermit Oswin:</color> Hm?", "<me>I heard", "Hermit Oswin:</color> Rats ate my stores", "Hermit Oswin:</color> Chase the rats off");
        Accept(game, "The Hermit's Stove");
        Close(game, "Follow the marker");
        LocationTests.WalkTo(game, 6, 6);
        // The ledger is the second quest taken, so no "Follow the marker" popup is waited for.
        TakeTheLedger(game, false);
        // The quest taken first stays tracked.
        Assert.True(game.WaitFor("UI/TrackedQuest/Title  \"The Hermit's Stove\""), game.Screen);

        game.Do("click QuestsButton");
        // Rows in the panel word a step differently from the tracker, such as "Visit South Yobos
        // Bank" for the ledger's first step.
        Assert.True(game.WaitFor("QuestRow(Clone)/Progress  \"Step 1/3 - Visit South Yobos Bank\""), game.Screen);
        Assert.Contains("QuestRow(Clone)/Progress  \"Step 1/3 - Kill 2 Rat (0/2)\"", game.Screen);
        // Track moves the tracker to the ledger, with the same minimap marker as in the first
        // test.
        game.Do("click Track");
        Assert.True(game.WaitFor("UI/TrackedQuest/Title  \"The Lost Ledger\""), game.Screen);
        Assert.True(game.WaitFor("minimap quest marker at (-12.19,-2.19)"), game.Screen);
        // No quest is completed yet, so the Completed tab shows no rows.
        game.Do("click Completed");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("QuestRow")), game.Screen);
        game.Do("click In Progress");
        Assert.True(game.WaitFor("QuestRow(Clone)/Title  \"The Hermit's Stove\""), game.Screen);

        // After the restart the tracked ledger is restored, with its step and minimap marker.
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor("UI/TrackedQuest/Step  \"Step 1/3: Ask at the South Yobos Bank\""), game.Screen);
        Assert.True(game.WaitFor("minimap quest marker at (-12.19,-2.19)"), game.Screen);
        game.Do("key Q");
        Assert.True(game.WaitFor("QuestRow(Clone)/Untrack"), game.Screen);
        // Untracking removes the tracker, every minimap quest mark and the PlayerPrefs key.
        game.Do("click Untrack");
        Assert.True(game.WaitFor(() => !game.Screen.Contains("TrackedQuest")), game.Screen);
        Assert.DoesNotContain("minimap quest", game.Screen);
        Assert.False(PlayerPrefs.HasKey("TrackedQuestID"));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void AfterARestartTheQuestIsBackAtItsStepWithItsMarkers()
    {
        using GameRun game = Enter();
        TakeTheLedger(game);
        AskAtTheBank(game);
        // The test waits for the server to store step 2 before it restarts the client.
        Assert.True(game.WaitFor(() => Progress(game, Ledger).Step == 2), game.Screen);

        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor("UI/TrackedQuest/Step  \"Step 2/3: Find the ledger by the old well\""), game.Screen);
        Assert.True(game.WaitFor("minimap quest marker at"), game.Screen);
        string screen = game.Screen;
        Assert.Contains("quest item Village Ledger at (11,11)", screen);
        Assert.Contains("quest marker over Village Ledger at (11,11)", screen);
        // The restored step points at the ledger, so nothing of the quest giver is shown.
        Assert.DoesNotContain("Elder Maren", screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void AQuestIsOfferedFromTheLevelItAsksFor()
    {
        using GameRun game = Enter();
        // A guest at its starting level is not offered this quest.
        Assert.DoesNotContain("Miner Brok", game.Screen);

        // Raising the server hero to level 3 and starting the client again brings up the offer's
        // marker.
        lock (game.State) game.ServerHero.Level = 3;
        game.Start();
        game.Do("click Play");
        Assert.True(game.WaitFor("quest marker over Miner Brok at (13,8)"), game.Screen);
    }
}
