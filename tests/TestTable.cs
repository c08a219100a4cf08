// Test helpers: a fresh table from the host's own scene builders, typed commands, and a
// hand-laid dungeon for the adventure tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestTable
{
    public static readonly List<Exception> Errors = new List<Exception>();
    public static StringWriter Screen;

    static TestTable()
    {
        Engine.UnhandledException += e => Errors.Add(e);
    }

    public static Model M => Logic.I.State;
    public static View V => Logic.I.GameView;

    /// <summary>
    /// A new table on an empty data folder (or the given one), at the title screen, with the
    /// clock, the cached adventures and the settings of a new start of the program.
    /// </summary>
    public static void start(int seed = 1, string data = null)
    {
        Errors.Clear();
        const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        typeof(Engine).GetProperty("Frame").SetValue(null, 0);
        typeof(Engine).GetField("now", statics).SetValue(null, 0.0);
        typeof(AdventureGenerator).GetField("myVersion", statics).SetValue(null, null);
        typeof(AdventureGenerator).GetField("myPotentialAdventures", statics).SetValue(null, null);
        QualitySettings.SetQualityLevel(0);
        UnityEngine.Screen.fullScreen = true;
        Application.persistentDataPath = data ?? Directory.CreateTempSubdirectory("table").FullName;
        UnityEngine.Random.InitState(seed);
        Screen = new StringWriter();
        Console.SetOut(Screen);
        Table.start();
    }

    public static string run(params string[] commands)
    {
        int from = Screen.GetStringBuilder().Length;
        foreach (string c in commands) Table.command(c);
        return Screen.ToString().Substring(from);
    }

    /// <summary>
    /// Seats the given kinds ("human" or "ai") from seat 0 on and starts the game.
    /// </summary>
    public static string play(params string[] seats)
    {
        start();
        for (int i = 0; i < seats.Length; i++) run("seat " + i + " " + seats[i]);
        return run("play");
    }

    /// <summary>
    /// Replaces the dungeon of a game waiting on its humans with the given rooms, laid out and
    /// labelled by BuildDungeon, and reveals its first room. Room 0 should be a gem room.
    /// </summary>
    public static ModelDungeon dungeon(params ModelRoom[] rooms)
    {
        var build = new BuildDungeon();
        var d = new ModelDungeon { Bravery = M.Players.Count, LivingMultiverses = 1 };
        d.Rooms.AddRange(rooms);
        build.labelRooms(M, d);
        build.layoutRooms(M, d);
        M.Dungeon = d;
        build.initializePlayers(M);
        V.Dungeon.cleanupDungeonView();
        Logic.I.addEvent(new RevealRooms());
        Engine.Run(8);
        return d;
    }

    public static ModelRoom gems(int cardId = 0) => new ModelRoom { Type = ModelRoom.RoomType.GEM, CardId = cardId };
    public static ModelRoom adventure(Model.Adventures a) => new ModelRoom { Type = ModelRoom.RoomType.ADVENTURE, Adventure = a };
    public static ModelRoom warning(int id) => new ModelRoom { Type = ModelRoom.RoomType.WARNING, Id = id };
    public static ModelRoom loot() => new ModelRoom { Type = ModelRoom.RoomType.LOOT };

    public static void noErrors()
    {
        Assert.Empty(Errors);
    }
}
