/*
 * Tests that drive the game end to end through the TestTable helpers. `start` resets the static
 * engine state and opens the title on a fresh data folder, `run` issues typed commands and returns
 * only the console text they print, and `play` seats players and starts a game. Assertions read
 * the live model `M` and view `V`, the values kept in PlayerPrefs, and private fields reached by
 * reflection. Every test shares the `Logic.I` singleton, which is why parallel runs are disabled.
 * Each test ends with `noErrors`, which fails on any exception the engine reported while it ran.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using flippant;
using TouchScript.Gestures;
using UnityEngine;
using Xunit;
using static TestTable;

public class TitleTests
{
    /// <summary>
    /// Reads the main menu view's private `myLines` dictionary by reflection. The tests expect one
    /// entry while a terminal wheel is open and none once a choice has been made.
    /// </summary>
    static IDictionary lines() =>
        (IDictionary)typeof(ViewMainMenu).GetField("myLines", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Logic.I.MainMenuView);

    /// <summary>
    /// The login wheel of one seat's terminal. Tapping its `Center` opens the wheel, and tapping it
    /// again closes the wheel.
    /// </summary>
    static PieMenu terminal(int seat) => Logic.I.MainMenuView.Terminal[seat].LoginMenu;

    /// <summary>
    /// Fires the tap handler directly, so the component must carry a `TapGesture`.
    /// </summary>
    static void tap(Component c) => c.GetComponent<TapGesture>().Tap();

    [Fact]
    public void OpeningATerminalMarksTheSeatBusyAndAChoiceSeatsIt()
    {
        start();
        tap(terminal(3).Center);
        // Opening the wheel alone marks the seat busy; the seat only becomes playing after a
        // choice.
        Assert.True(M.myPotentialPlayers[3].QBusy);
        Assert.Single(lines());
        // The `wait 1` lets the frame that prints the wheel's options run before the output is
        // checked.
        Assert.Contains("seat 3 wheel: Human, AI", run("wait 1"));

        Assert.Contains("Play: on", run("seat 3 human"));
        Assert.Empty(lines());
        Assert.True(M.myPotentialPlayers[3].QPlaying);
        Assert.False(M.myPotentialPlayers[3].QAI);
        noErrors();
    }

    [Fact]
    public void PlayIsOnOnlyWithNoSeatBusyAndOneSeatPlaying()
    {
        start();
        run("seat 0 ai");
        // A single AI seat with no seat busy is enough to turn Play on.
        Assert.True(Logic.I.MainMenuView.PlayButton.QActive);

        // A seat still choosing turns Play off, even with another seat playing.
        tap(terminal(1).Center);
        Assert.Contains("Play: off", run("wait 1"));

        // Closing the wheel without a choice frees the seat again.
        tap(terminal(1).Center);
        Assert.Contains("Play: on", run("wait 1"));
        // The seat is free again but was never seated, so it isn't playing.
        Assert.False(M.myPotentialPlayers[1].QPlaying);

        // Removing the only player leaves nobody to play.
        Assert.Contains("Play: off", run("seat 0 remove"));
        Assert.False(M.myPotentialPlayers[0].QPlaying);
        noErrors();
    }

    [Fact]
    public void TheWheelOffersOnlyWhatTheSeatCanChange()
    {
        start();
        run("seat 2 ai");
        tap(terminal(2).Center);
        // Seat 2 is already an AI, so its wheel drops the AI option and adds Remove. Asking for
        // `ai` again is reported rather than applied.
        Assert.Contains("seat 2 wheel: Remove, Human", run("wait 1"));
        Assert.Contains("seat 2's wheel has no AI", run("seat 2 ai"));
        noErrors();
    }

    [Fact]
    public void TitleEventsAreSavedAndTheGameReplaysThem()
    {
        start();
        run("seat 4 human", "seat 1 ai");
        string saved = PlayerPrefs.GetString("MainMenuSave");
        // The autosave holds three events after the two seatings.
        Assert.Equal(3, Logic.I.load("autosave").Count);
        Assert.Contains("AddPlayer", saved);

        run("play");
        // Players are ordered by table position, not by the order they were seated: seat 4 was
        // added first, yet the list reads 1, 4.
        Assert.Equal(new[] { 1, 4 }, M.Players.Select(p => p.TablePos));
        Assert.True(M.at(1).QAI);
        Assert.False(M.at(4).QAI);
        noErrors();
    }
}

public class GameStartTests
{
    [Fact]
    public void AGameSeatsThePlayersInTableOrderAndPicksTheLeastUsedAdventures()
    {
        start();
        run("reset adventures");
        // After the reset, Banker and Sphinx each have one use, so a pick of the least-used
        // adventures passes over them.
        AdventureGenerator.useAdventure(Model.Adventures.Banker);
        AdventureGenerator.useAdventure(Model.Adventures.Sphinx);
        run("seat 6 human", "seat 2 ai", "play");
        // Play loads the scene at build index 1.
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(new[] { 2, 6 }, M.Players.Select(p => p.TablePos));
        Assert.Equal(5, M.TheAdventures.Distinct().Count());
        Assert.DoesNotContain(Model.Adventures.Banker, M.TheAdventures);
        Assert.DoesNotContain(Model.Adventures.Sphinx, M.TheAdventures);
        for (int i = 0; i < Model.MAX_PLAYERS; i++)
            Assert.Equal(i == 2 || i == 6, V.PlayerAreas[i].gameObject.activeSelf);
        noErrors();
    }

}

public class RevealTests
{
    [Fact]
    public void TheFirstRoomIsRevealedWithItsGemsAndOdds()
    {
        string screen = play("human");
        ModelRoom first = M.Dungeon.Rooms[0];
        var fresh = new ModelRoom { CardId = first.CardId };
        fresh.setGems(M.Dungeon.Bravery);

        Assert.Same(first, M.Dungeon.CurrRooms[0]);
        Assert.Equal(fresh.Gems, first.Gems + M.at(0).InHand);
        Assert.Contains("Gems: " + fresh.Gems, screen);
        Assert.Contains("Gem share: " + M.Dungeon.GemShare.ToString("F1"), screen);
        // Odds are shown as a whole percentage, so 0.25 is printed as "Lair odds: 25%".
        Assert.Contains("Lair odds: " + (100 * M.Dungeon.LairOdds).ToString("F0") + "%", screen);
        Assert.Contains("seat 0 wheel: LEAVE, AI_CONTROLLED, STAY", screen);
        noErrors();
    }

    [Fact]
    public void BatsSwarmAtEveryFifthDepth()
    {
        play("human");
        // A long flight time keeps the spawned bats alive as children of the swarm until they are
        // counted.
        V.Dungeon.BatSwarm.FlightTime = 100;
        dungeon(gems(), gems(1), gems(2), gems(3), gems(4), gems(5), warning(0), warning(0));
        // Three STAYs bring seat 0 to depth 3, and no bats appear yet. The fourth STAY reaches
        // depth 4, the fifth depth when counting from 0, and spawns a full swarm.
        run("pick 0 STAY", "pick 0 STAY", "pick 0 STAY");
        Assert.Equal(0, V.Dungeon.BatSwarm.transform.childCount);
        run("pick 0 STAY");
        Assert.Equal(4, M.at(0).room().Depth);
        Assert.Equal(V.Dungeon.BatSwarm.SwarmSize, V.Dungeon.BatSwarm.transform.childCount);
        noErrors();
    }
}

public class ChoosingTests
{
    static void tap(Component c) => c.GetComponent<TapGesture>().Tap();

    [Fact]
    public void APickStartsTheCountdownAndAChangeOfMindStopsIt()
    {
        play("human", "human");
        run("pick 0 STAY");
        // Seat 1 hasn't chosen: nothing counts down.
        Assert.Equal(0, V.at(0).OptionMenu.Center.Timer.fillAmount);

        PieMenu wheel = V.at(1).OptionMenu;
        tap(wheel.Center);
        // Both seats have now chosen, so seat 0's countdown starts filling. Half a second in, the
        // fill is between 0.1 and 0.9.
        tap(wheel.Slots[5]);
        Engine.Run(0.5f);
        Assert.InRange(V.at(0).OptionMenu.Center.Timer.fillAmount, 0.1f, 0.9f);

        // Seat 1 opens its wheel again: the countdown stops and nobody moves.
        tap(wheel.Center);
        // Two seconds pass with the wheel open and the fill stays at 0, so the countdown has not
        // resumed.
        Engine.Run(2);
        Assert.Equal(0, V.at(0).OptionMenu.Center.Timer.fillAmount);
        Assert.Single(M.at(0).Visited);

        tap(wheel.Slots[0]);
        // After seat 1 picks slot 0, 1.6 seconds is enough for the countdown to finish. Seat 0
        // moves to a second room, while seat 1 stays at one room and ends up outside.
        Engine.Run(1.6f);
        Assert.Equal(2, M.at(0).Visited.Count);
        Assert.Single(M.at(1).Visited);
        Assert.False(M.at(1).QInside);
        noErrors();
    }

    [Fact]
    public void ASeatSwitchedToAIChoosesForItselfUntilTakenBack()
    {
        play("human", "human");
        run("ai 0");
        Assert.True(M.at(0).QAI);
        Assert.Equal("AI_CONTROLLED", V.at(0).OptionMenu.Center.Icon.sprite.name);

        // Nothing ahead is known yet to be a lair, so the AI stays.
        run("pick 1 STAY");
        // The AI's STAY moved seat 0 on to a second room.
        Assert.Equal(2, M.at(0).Visited.Count);
        Assert.True(M.at(0).QInside);

        // A pick made by hand hands the seat back from the AI and records that choice.
        run("pick 0 STAY");
        Assert.False(M.at(0).QAI);
        Assert.Equal(Model.Options.STAY, M.at(0).SelectedOption);
        noErrors();
    }

    [Fact]
    public void TheExpectedValueShowsOnATouchAndHidesOnTheNext()
    {
        play("human");
        run("value 0");
        Player p = M.at(0);
        string shown = V.at(0).ExpectedValue.text;
        // The text is the signed value to one decimal place, for example 2.34 shown as "+2.3". A
        // negative value keeps its own minus sign.
        Assert.StartsWith((p.expectedValue() >= 0 ? "+" : "") + p.expectedValue().ToString("F1"), shown);
        run("value 0");
        Assert.Equal("", V.at(0).ExpectedValue.text);
        noErrors();
    }
}

public class KeptFiguresTests
{
    [Fact]
    public void FiguresOfAFinishedGameAreShownOnTheNextStartAndCanBeReset()
    {
        start(3);
        // Two AI seats on seed 3, with 900 seconds of waiting to carry the game through to its
        // end.
        run("seat 0 ai", "seat 1 ai", "play", "wait 900");
        int depth = M.TheStats.MaxDepth;
        Assert.True(depth > 0);

        // A new start on the same data folder loads the figures kept by the finished game.
        start(4, Application.persistentDataPath);
        Assert.Contains("MaxDepth: " + depth, run("stats"));
        run("reset stats");
        Assert.Contains("MaxDepth: 0", run("stats"));
        // A later start still reads 0, so the reset was saved and not only shown.
        start(5, Application.persistentDataPath);
        Assert.Contains("MaxDepth: 0", run("stats"));
        noErrors();
    }

    [Fact]
    public void AdventureUseCountsCanBeReset()
    {
        play("ai");
        Assert.Contains(PlayerPrefsX.GetIntArray("USES"), u => u > 0);
        run("menu", "reset adventures");
        Assert.All(PlayerPrefsX.GetIntArray("USES"), u => Assert.Equal(0, u));
        // `USES` and `ADVENTURES` are parallel arrays: `USES[i]` counts the games that used
        // `ADVENTURES[i]`. The reset zeroes the counts but keeps all 10 adventures.
        Assert.Equal(10, PlayerPrefsX.GetIntArray("ADVENTURES").Length);

        // Without the reset the next game would pick only unused adventures, and the first
        // game's counts would stay.
        run("seat 0 ai", "play");
        int[] uses = PlayerPrefsX.GetIntArray("USES");
        var used = PlayerPrefsX.GetIntArray("ADVENTURES").Where((a, i) => uses[i] > 0);
        Assert.All(used, a => Assert.Contains((Model.Adventures)a, M.TheAdventures));
        noErrors();
    }
}

public class HistoryTests
{
    /// <summary>
    /// Reads the length of the private `myEvents` history list that `Logic.I` holds.
    /// </summary>
    static int history() =>
        ((System.Collections.Generic.List<ControlEvent>)typeof(Control).GetField("myEvents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Logic.I)).Count;

    /// <summary>
    /// Flattens the adventures, dungeon, rooms, player holdings, stats and use counts into one
    /// string, so that two models can be compared by value.
    /// </summary>
    static string state() =>
        string.Join(" ", M.TheAdventures) + " | " + M.DungeonId + " " +
        string.Join(" ", M.Dungeon.Rooms.Select(r => r.Type + "@" + r.Pos.X + "," + r.Pos.Y + ":" + r.Gems + "/" + r.Coins + "/" + r.Value)) +
        " | " + string.Join(" ", M.Players.Select(p => p.InHand + "/" + p.InChest + "/" + p.Visited.Count)) + " | " + M.TheStats.toText(null) +
        " | " + string.Join(" ", PlayerPrefsX.GetIntArray("USES"));

    [Fact]
    public void UndoRevertsTheTrailingDelaysAndStopsAtAnEventThatCantBeUndone()
    {
        play("human");
        int before = history();
        Logic.I.addEvent(new EDelay(0.1f));
        Logic.I.addEvent(new EDelay(0.1f));
        Engine.Run(1);
        Assert.Equal(before + 2, history());

        // A plain undo removes both trailing delays, bringing the history back to its earlier
        // length.
        run("undo");
        Assert.Equal(before, history());
        // A refused undo leaves the pending events to run.
        Logic.I.addEvent(new EDelay(0.1f));
        // The refused undo still lets the new delay run, so the history grows by one.
        Assert.Contains("can't be undone", run("undo"));
        Assert.Equal(before + 1, history());
        noErrors();
    }

    [Fact]
    public void LazyUndoDropsTheDelaysAndRebuildsTheModelFromTheRest()
    {
        // On this seed the AI crosses a lava lake after seat 0 leaves.
        G.play(36, "human", "ai");
        run("pick 0 LEAVE");
        Assert.Equal(1, M.TheStats.LavaLakesCrossed);
        int before = history();
        Model old = M;
        string played = state();
        Logic.I.addEvent(new EDelay(0.1f));
        // A delay that can't be undone but continues the undo is kept and passed over.
        Logic.I.addEvent(new EDelay(0.1f) { QUndoable = false });
        Engine.Run(1);

        // The lazy undo drops the undoable delay but keeps the other one, and it builds a new
        // model instead of editing the old one.
        run("undo lazy");
        Assert.Equal(before + 1, history());
        Assert.NotSame(old, M);
        Assert.Equal(new[] { 0, 1 }, M.Players.Select(p => p.TablePos));
        Assert.True(M.at(1).QAI);
        // The replay draws the same adventures and rooms and counts the same figures and uses, and
        // starts no countdown or lake crossing of its own.
        Assert.Equal(played, state());
        // Five more seconds change nothing, so the rebuilt game is waiting on seat 0 just as
        // before.
        run("wait 5");
        Assert.Equal(played, state());
        noErrors();
    }
}

public class SettingsTests
{
    [Fact]
    public void SettingsScreenshotMenuAndQuit()
    {
        start();
        Assert.Contains("quality: 2", run("quality 2"));
        bool full = UnityEngine.Screen.fullScreen;
        run("fullscreen");
        Assert.NotEqual(full, UnityEngine.Screen.fullScreen);

        run("screenshot");
        // The screenshot is saved into the autosave folder under the data path.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "savedGames", "autosave", "Snapshot.png")));

        run("seat 0 human", "play");
        // Once a game is running, quality can no longer be changed.
        Assert.Contains("only at the title screen", run("quality 1"));
        run("menu");
        Assert.NotNull(Logic.I.MainMenuView);

        bool quit = false;
        // The quitting event is the only sign the test can observe that `quit` was handled.
        Application.quitting += () => quit = true;
        run("quit");
        Assert.True(quit);
        noErrors();
    }
}
