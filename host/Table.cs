// The host's table: turns typed commands into the touches and buttons of the scenes, runs the
// engine after each, and prints what a player would see that no text on the table shows.
using System;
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
    /// Longest simulated time one command runs the game before the prompt comes back.
    /// </summary>
    private static float SETTLE_TIME = 60f;

    public static void start()
    {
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
        settle();
        show();
    }

    static void run(string[] w)
    {
        Logic l = Scenes.Logic;
        switch (w[0])
        {
            case "seat": seat(seatNumber(w, 1), word(w, 2)); break;
            case "play": tap(menu().PlayButton.gameObject); break;
            case "pick": pick(seatNumber(w, 1), word(w, 2)); break;
            case "ai": pick(seatNumber(w, 1), Model.Options.AI_CONTROLLED.ToString()); break;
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
        if (!wheel.gameObject.activeInHierarchy)
            throw new InvalidOperationException("seat " + n + " has nothing to choose now");
        choose(wheel, option, "seat " + n);
    }

    /// <summary>
    /// As a player does it: opens the wheel with its centre, then touches the slot with that icon.
    /// </summary>
    static void choose(PieMenu wheel, string icon, string who)
    {
        if (!qOpen(wheel)) tap(wheel.Center.gameObject);
        Image slot = wheel.Slots.FirstOrDefault(s => s.gameObject.activeInHierarchy &&
            string.Equals(s.sprite.name, icon, StringComparison.OrdinalIgnoreCase));
        if (slot == null)
            throw new InvalidOperationException(who + "'s wheel has no " + icon);
        tap(slot.gameObject);
    }

    /// <summary>
    /// Runs the engine a few seconds, or in a game until a human seat is asked to choose.
    /// </summary>
    static void settle()
    {
        if (Scenes.Logic.GameView == null)
        {
            Engine.Run(3);
            return;
        }
        for (float t = 0; t < SETTLE_TIME; t += 0.5f)
        {
            Engine.Run(0.5f);
            if (t >= 2 && qAwaitingHuman()) return;
        }
    }

    static bool qAwaitingHuman()
    {
        Model m = Scenes.Logic.State;
        return m != null && m.Players != null && m.Players.Any(p => !p.QAI && p.QInside && !p.SelectedOption.HasValue &&
            Scenes.Logic.GameView.at(p.TablePos).OptionMenu.gameObject.activeInHierarchy);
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
