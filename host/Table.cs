// The host's table: turns typed commands into the touches and buttons of the scenes, runs the
// engine after each, and prints what a player would see that no text on the table shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using flippant;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Table
{
    /// <summary>
    /// The longest flight of gems, coins or loot: a step's figures show when it lands.
    /// </summary>
    private static float FLIGHT_TIME = 2f;

    /// <summary>
    /// A game that in this long has neither asked a human nor ended has stopped for good (an undo
    /// can drop the events that would carry it on).
    /// </summary>
    private static float STALL_TIME = 3600f;

    /// <summary>
    /// Seats of humans that the AI plays now, until a pick takes them back.
    /// </summary>
    private static readonly HashSet<int> myAISeats = new HashSet<int>();

    public static void start()
    {
        myAISeats.Clear();
        Scenes.register();
        SceneManager.LoadScene(Scenes.TITLE);
        Engine.Run(1);
        show();
    }

    public static void command(string line)
    {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        Console.WriteLine("> " + string.Join(" ", w));
        try
        {
            run(w);
        }
        catch (InvalidOperationException e)
        {
            Console.WriteLine(e.Message);
        }
        catch (FormatException)
        {
            Console.WriteLine("usage: see README.md");
        }
        catch (Exception e)
        {
            Engine.Report(e);
        }
        settle();
        show();
    }

    static void run(string[] w)
    {
        Logic l = Scenes.Logic;
        switch (w[0])
        {
            case "seat": seat(seatNumber(w, 1), word(w, 2)); break;
            case "play": tap(menu().PlayButton.gameObject); myAISeats.Clear(); break;
            case "pick": pick(seatNumber(w, 1), word(w, 2)); myAISeats.Remove(num(w, 1)); break;
            case "ai": pick(seatNumber(w, 1), Model.Options.AI_CONTROLLED.ToString()); myAISeats.Add(num(w, 1)); break;
            case "value": tap(game().at(seatNumber(w, 1)).ExpectedValue.gameObject); break;
            case "wait": Engine.Run(float.Parse(word(w, 1), CultureInfo.InvariantCulture)); break;
            case "stats": l.populateStats(Scenes.StatsText); break;
            case "reset":
                if (word(w, 1) == "stats") Logic.resetStats();
                else if (word(w, 1) == "adventures") AdventureGenerator.resetAdventureGenerator();
                else throw new FormatException();
                break;
            case "undo":
                if (w.Length > 1 && w[1] == "lazy") l.lazyUndo();
                else l.undo();
                break;
            case "quality":
                menu().setQuality(num(w, 1));
                Console.WriteLine("quality: " + QualitySettings.GetQualityLevel());
                break;
            case "fullscreen":
                menu().toggleFullscreen();
                Console.WriteLine("fullscreen: " + (Screen.fullScreen ? "on" : "off"));
                break;
            case "screenshot": l.saveScreenshot(); break;
            case "menu": l.exitToMainMenu(Scenes.TITLE); break;
            case "quit": l.exitApplication(); break;
            default: throw new FormatException();
        }
    }

    static string word(string[] w, int i)
    {
        if (i >= w.Length) throw new FormatException();
        return w[i];
    }

    static int num(string[] w, int i)
    {
        return int.Parse(word(w, i));
    }

    static int seatNumber(string[] w, int i)
    {
        int n = num(w, i);
        if (n < 0 || n >= Model.MAX_PLAYERS) throw new FormatException();
        return n;
    }

    static void seat(int n, string what)
    {
        ViewLogin login = menu().Terminal[n];
        Sprite icon = what == "human" ? login.AddHuman : what == "ai" ? login.AddAI : what == "remove" ? login.RemovePlayer : null;
        if (icon == null) throw new FormatException();
        choose(login.LoginMenu, icon.name, "seat " + n);
    }

    static void pick(int n, string option)
    {
        PieMenu wheel = game().at(n).OptionMenu;
        // The AI's seat shows its wheel only while its countdown runs: wait for it to take the seat back.
        if (!wheel.gameObject.activeInHierarchy && Scenes.Logic.State.at(n)?.QAI == true)
            runUntil(() => wheel.gameObject.activeInHierarchy);
        if (!wheel.gameObject.activeInHierarchy)
            throw new InvalidOperationException("seat " + n + " has nothing to choose now");
        choose(wheel, option, "seat " + n);
    }

    /// <summary>
    /// As a player does it: opens the wheel with its centre, then touches the slot with that icon.
    /// A wheel without that icon is left as it is.
    /// </summary>
    static void choose(PieMenu wheel, string icon, string who)
    {
        Func<Image, bool> named = s => s.sprite != null && string.Equals(s.sprite.name, icon, StringComparison.OrdinalIgnoreCase);
        if (wheel.Slots.Any(named) && !qOpen(wheel)) tap(wheel.Center.gameObject);
        Image slot = wheel.Slots.FirstOrDefault(s => s.gameObject.activeInHierarchy && named(s));
        if (slot == null)
            throw new InvalidOperationException(who + "'s wheel has no " + icon);
        tap(slot.gameObject);
    }

    /// <summary>
    /// Runs the engine a few seconds, or in a game until a human seat has to choose (or the AI's
    /// seat of a human shows its wheel again) or the game is over. Then it runs on while flights
    /// may still land, so the step's figures show before the wheel.
    /// </summary>
    static void settle()
    {
        if (Scenes.Logic.GameView == null)
        {
            Engine.Run(3);
            return;
        }
        var down = new HashSet<int>();
        runUntil(() =>
        {
            down.UnionWith(myAISeats.Where(n => !qWheelUp(n)));
            return qAwaitingHuman() || myAISeats.Any(n => down.Contains(n) && qWheelUp(n));
        });
        // The AI's countdown sends the choices out 1.5 s after its wheel shows.
        for (float t = 0; t < FLIGHT_TIME && (qAwaitingHuman() || t < 1); t += Engine.FrameTime)
            Engine.Step();
    }

    /// <summary>
    /// Runs frames until done, the game is over or the game has stalled.
    /// </summary>
    static void runUntil(Func<bool> done)
    {
        for (float t = 0; t < STALL_TIME; t += Engine.FrameTime)
        {
            Engine.Step();
            if (done() || qOver()) return;
        }
    }

    static bool qAwaitingHuman()
    {
        Model m = Scenes.Logic.State;
        return m != null && m.Players != null && m.Players.Any(p => !p.QAI && !p.SelectedOption.HasValue && qWheelUp(p.TablePos));
    }

    static bool qWheelUp(int n)
    {
        return Scenes.Logic.State.at(n)?.QInside == true && Scenes.Logic.GameView.at(n).OptionMenu.gameObject.activeInHierarchy;
    }

    static bool qOver()
    {
        return Scenes.Logic.GameView == null || Scenes.Logic.GameView.PlayerAreas.Any(pa => pa.PlaceRibbon.activeInHierarchy);
    }

    /// <summary>
    /// The wheels that are up, with their icons, Play's state at the title, and the place ribbons
    /// and achievements once the game has shown them.
    /// </summary>
    public static void show()
    {
        Logic l = Scenes.Logic;
        if (l.MainMenuView != null)
        {
            foreach (ViewLogin t in l.MainMenuView.Terminal.Where(t => qOpen(t.LoginMenu)))
                Console.WriteLine("seat " + t.TablePosition + " wheel: " + icons(t.LoginMenu));
            Console.WriteLine("Play: " + (l.MainMenuView.PlayButton.QActive ? "on" : "off"));
        }
        else if (l.GameView != null)
        {
            foreach (ViewPlayer pa in l.GameView.PlayerAreas)
            {
                if (pa.OptionMenu.gameObject.activeInHierarchy)
                    Console.WriteLine("seat " + pa.TablePosition + " wheel" + (qOpen(pa.OptionMenu) ? " (open)" : "") + ": " + icons(pa.OptionMenu));
                if (pa.PlaceRibbon.activeInHierarchy)
                {
                    var awards = new[] { pa.AchievementHighestScore, pa.AchievementMostGemsLost, pa.AchievementDeepestExplored,
                        pa.AchievementTimid, pa.AchievementBold, pa.AchievementPsychic, pa.AchievementSkynet }.Where(a => a.activeSelf);
                    Console.WriteLine("seat " + pa.TablePosition + ": " + pa.PlaceRibbon.GetComponent<Image>().sprite.name +
                        (awards.Any() ? "; " + string.Join(", ", awards.Select(a => a.name)) : ""));
                }
            }
        }
    }

    /// <summary>
    /// An open wheel's shown slots; a closed wheel's icons, as they sit round its centre.
    /// </summary>
    static string icons(PieMenu wheel)
    {
        bool open = qOpen(wheel);
        return string.Join(", ", wheel.Slots.Where(s => s.sprite != null && (!open || s.gameObject.activeInHierarchy))
            .Select(s => s.sprite.name));
    }

    static bool qOpen(PieMenu wheel)
    {
        return wheel.Slots.Any(s => s.gameObject.activeInHierarchy);
    }

    static void tap(GameObject target)
    {
        target.GetComponent<TapGesture>().Tap();
    }

    static ViewMainMenu menu()
    {
        if (Scenes.Logic.MainMenuView == null) throw new InvalidOperationException("only at the title screen");
        return Scenes.Logic.MainMenuView;
    }

    static View game()
    {
        if (Scenes.Logic.GameView == null) throw new InvalidOperationException("only during a game");
        return Scenes.Logic.GameView;
    }
}
