// The host's scene builders: they do what Unity's scene files would, creating each scene's objects
// in code, wiring their fields and filling art with blank, named placeholders.
using System;
using System.Linq;
using flippant;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the title and game scenes entirely in code. register hands the two builders to
/// SceneManager under the TITLE and GAME indices. Each builder starts with beginScene, which makes
/// a fresh inactive root, a new prefab holder, a Logic and a statistics Text, and publishes them
/// through the static fields. The builder then adds views and fills their fields with placeholder
/// sprites, clips and materials named after their role, and activates the root as its last step.
/// Because myPrefabs is replaced per scene, the helpers that put prefabs under it must run after
/// beginScene.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Table.start loads TITLE, and the Play button's tap starts GAME through Logic.startGame.
    /// </summary>
    public const int TITLE = 0;
    public const int GAME = 1;

    /// <summary>
    /// The loaded scene's Logic and its statistics screen.
    /// </summary>
    public static Logic Logic;
    /// <summary>
    /// Both are reassigned on every beginScene call, so a reference kept from an earlier scene
    /// still points at that scene's objects.
    /// </summary>
    public static Text StatsText;

    /// <summary>
    /// Inactive holder: prefabs under it are wired but never run, as prefab assets.
    /// </summary>
    private static Transform myPrefabs;

    /// <summary>
    /// Table.start calls this just before loading TITLE, so both builders are registered when that
    /// first load happens.
    /// </summary>
    public static void register()
    {
        SceneManager.RegisterBuilder(TITLE, buildTitle);
        SceneManager.RegisterBuilder(GAME, buildGame);
    }

    /// <summary>
    /// Both scenes are built under an inactive root and switched on at the end, so every Awake
    /// sees its fields wired, as in a loaded scene.
    /// </summary>
    static Transform beginScene(string name)
    {
        var root = new GameObject(name);
        // The root is deactivated before any component is added, so nothing below wakes while the
        // builder is still wiring fields.
        root.SetActive(false);
        // The holder stays inactive even after the root is switched on, so prefabs parented to it
        // never run; a new holder is made for each scene.
        myPrefabs = make("Prefabs", root.transform, false).transform;
        // Logic is created here so that both builders, and Table, reach the current scene's Logic
        // through the static field.
        Logic = add<Logic>("Logic", root.transform);
        StatsText = add<Text>("Statistics", root.transform);
        return root.transform;
    }

    static void buildTitle()
    {
        Transform t = beginScene("Title");
        // This local copy is captured by the Play lambda, which keeps calling this scene's Logic
        // even after a later beginScene replaces Scenes.Logic.
        Logic logic = Logic;
        var menu = add<ViewMainMenu>("Main Menu", t);
        logic.MainMenuView = menu;

        menu.PlayButton = add<FadeButton>("Play", t);
        // Table.tap looks up a TapGesture on the target, so Play needs one to be pressable from
        // the command line.
        menu.PlayButton.gameObject.AddComponent<TapGesture>();
        menu.PlayButton.Graphic = menu.PlayButton.gameObject.AddComponent<Image>();
        menu.PlayButton.OnTap = () => logic.startGame(GAME);
        // The line prefab sits under the inactive holder, so it is only a template.
        menu.LinePrefab = add<TexturedLine>("Line", myPrefabs);

        // Terminal i is the seat with TablePosition i, which is how Table.seat finds a seat's
        // terminal by number.
        menu.Terminal = new ViewLogin[Model.MAX_PLAYERS];
        for (int i = 0; i < Model.MAX_PLAYERS; i++)
        {
            var login = add<ViewLogin>("Terminal " + i, t);
            login.TablePosition = i;
            login.transform.position = seatPosition(i);
            login.LoginMenu = pieMenu("Terminal " + i + " wheel", login.transform, 4);
            // Table.seat maps human, ai and remove to AddHuman, AddAI and RemovePlayer, then taps
            // the slot whose sprite name matches that sprite's name, ignoring case.
            login.Nobody = sprite("Nobody");
            login.SelectingSprite = sprite("Selecting");
            login.AddHuman = sprite("Human");
            login.AddAI = sprite("AI");
            login.RemovePlayer = sprite("Remove");
            menu.Terminal[i] = login;
        }
        // Activating the root last lets every Awake in the title scene run with its fields already
        // set.
        t.gameObject.SetActive(true);
    }

    static void buildGame()
    {
        Transform t = beginScene("Game");
        add<Camera>("Main Camera", t).transform.position = new Vector3(6, -8, -50);
        var canvas = add<Canvas>("Overlay Canvas", t);
        canvas.planeDistance = 10;

        var audio = add<AudioManager>("Audio", t);
        audio.Source = audio.gameObject.AddComponent<AudioSource>();
        // Reflection fills every AudioClip field with a placeholder named after that field; for
        // example, Banker gets a clip named "Banker". The array fields are AudioClip[], so the
        // filter skips them, and they are filled below.
        foreach (var f in typeof(AudioManager).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            f.SetValue(audio, new AudioClip { name = f.Name });
        audio.Warning = clips("Warning", 5);
        audio.DungeonNumber = clips("Dungeon", 5);
        audio.Carnie = clips("Carnie", 3);

        var v = add<View>("View", t);
        Logic.GameView = v;
        v.OverlayCanvas = canvas;
        // The array is sized by the largest enum value plus one, not by the count, so (int)o
        // always indexes it; values 0, 1 and 5 would give length 6, with entries 2 to 4 left null.
        v.OptionIcons = new Sprite[Enum.GetValues<Model.Options>().Max(o => (int)o) + 1];
        foreach (Model.Options o in Enum.GetValues<Model.Options>())
            v.OptionIcons[(int)o] = sprite(o.ToString());
        // Table.show prints these sprite names, such as "1st place", for each seat whose ribbon is
        // active.
        v.PlaceRibbons = new[] { "1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th", "9th" }
            .Select(s => sprite(s + " place")).ToArray();
        v.DungeonValue = add<Text>("Dungeon", t);
        v.GemShareText = add<Text>("Gem share", t);
        v.LairOddsText = add<Text>("Lair odds", t);
        // The dialogs start inactive and stay hidden until the game shows them.
        v.AdventureDialog = make("Adventure Dialog", t, false);
        v.AdventureDialogLabel = add<Text>("Adventure", v.AdventureDialog.transform);
        v.MonkeyDialog = make("Monkey Dialog", t, false);
        v.TutorialDialog = make("Tutorial Dialog", t, false);
        v.TheSpider = make("Spider", t, false);
        add<Animator>("Spider Model", v.TheSpider.transform);
        // The monte dialog is built under the overlay canvas, not the scene root.
        v.ThreeCardMonteDialog = threeCardDialog(canvas.transform);
        v.Dungeon = dungeon(t);

        for (int i = 0; i < Model.MAX_PLAYERS; i++)
        {
            // Index i is the seat's table position in both arrays; player areas go under the
            // canvas and tokens under the scene root.
            v.PlayerAreas[i] = playerArea(i, canvas.transform);
            v.myPlayerTokens[i] = token(i, t);
        }
        t.gameObject.SetActive(true);
    }

    static ViewPlayer playerArea(int i, Transform parent)
    {
        string seat = "Seat " + i;
        var pa = add<ViewPlayer>(seat, parent);
        Transform pt = pa.transform;
        pa.TablePosition = i;
        pt.position = seatPosition(i);
        // The in-game option wheel has six slots, against four on the title screen's login wheels.
        pa.OptionMenu = pieMenu(seat + " wheel", pt, 6);
        pa.HandIcon = make("In-Hand Icon", pt);
        pa.HandGemsText = add<Text>(seat + " hand", pt).gameObject;
        pa.HandGemIcon = make("Hand Gem", pt);
        pa.ExpectedValue = add<Text>(seat + " expected value", pt);
        // The tap gesture lets Table's value command tap a seat's expected value.
        pa.ExpectedValue.gameObject.AddComponent<TapGesture>();
        pa.ChestIcon = make("Chest Icon", pt);
        pa.ChestMoneyText = add<Text>(seat + " chest", pt).gameObject;
        pa.IgnotIcon = make("Ingot Icon", pt);
        pa.IgnotCountText = add<Text>(seat + " ingots", pt).gameObject;

        var game = add<ViewMiniGameCatch>("Catch Game", pt);
        game.gameObject.AddComponent<MetaGesture>();
        pa.CatchGame = game;

        pa.ThievingMonkey = make("Thieving Monkey", pt);
        // Table.show prints this Image's sprite name, and Table.qOver treats any active ribbon as
        // the end of the game.
        pa.PlaceRibbon = add<Image>("Place Ribbon", pt).gameObject;
        // Table.show prints these object names for the achievements that are active.
        pa.AchievementTimid = make("Timid", pt);
        pa.AchievementMostGemsLost = make("Most Gems Lost", pt);
        pa.AchievementHighestScore = make("Highest Score", pt);
        pa.AchievementDeepestExplored = make("Deepest Explored", pt);
        pa.AchievementBold = make("Bold", pt);
        pa.AchievementSkynet = make("Skynet", pt);
        pa.AchievementPsychic = make("Psychic", pt);
        return pa;
    }

    static ViewPlayerToken token(int i, Transform parent)
    {
        var token = add<ViewPlayerToken>("Token " + i, parent);
        add<SpriteRenderer>("Token Icon", token.transform);
        // The token's line prefab is parented to the inactive holder, not to the token.
        token.TexturedLinePrefab = add<TexturedLine>("Token Line", myPrefabs).gameObject;
        token.Delta = markers("Delta", 2, token.transform);
        token.Queen = markers("Queen", 6, token.transform);
        token.Changling = markers("Changling", 6, token.transform);
        return token;
    }

    static ViewDungeon dungeon(Transform parent)
    {
        var vd = add<ViewDungeon>("Dungeon", parent);
        vd.BatSwarm = add<ViewBatGenerator>("Bat Swarm", vd.transform);
        vd.BatSwarm.BatPrefab = make("Bat", myPrefabs);

        // Like the bat, gem, coins, rooms and walls below, the reveal cube is a template under the
        // inactive holder.
        vd.RevealCube = make("Reveal Cube", myPrefabs);
        add<MeshRenderer>("Reveal Cube Mesh", vd.RevealCube.transform).material = new Material();

        var gem = add<ViewMasterGem>("Gem", myPrefabs);
        gem.NumbersGemsLabel = add<TextMesh>("Gems", gem.transform);
        gem.Underscore = make("Underscore", gem.transform);
        add<MeshRenderer>("Gem Mesh", gem.transform);
        vd.MasterGem = gem.gameObject;

        // Range(1, 3) yields 1, 2 and 3, so the coins are named "Coin 1" to "Coin 3" and stored at
        // positions 0 to 2.
        vd.MasterCoins = Enumerable.Range(1, 3).Select(part =>
        {
            var coin = add<ViewMasterCoin>("Coin " + part, myPrefabs);
            coin.NumberCoinsLabel = add<TextMesh>("Coins", coin.transform);
            coin.Underscore = make("Underscore", coin.transform);
            return coin.gameObject;
        }).ToArray();

        vd.GemRoomPrefab = room("Gem Room");
        vd.WarningRoomPrefab = room("Warning Room");
        vd.DangerRoomPrefab = room("Danger Room");
        vd.AdventurePoisonedSpider = room("Poisoned Spider Room");
        // As with OptionIcons, the array is sized by the largest enum value, so (int)a indexes it
        // and room names come from the enum's names.
        vd.AdventureRoomPrefab = new GameObject[Enum.GetValues<Model.Adventures>().Max(a => (int)a) + 1];
        foreach (Model.Adventures a in Enum.GetValues<Model.Adventures>())
            vd.AdventureRoomPrefab[(int)a] = room(a + " Room");

        vd.LootRoomPrefab = room("Loot Room");
        // ViewRoomLoot goes on the loot room prefab itself, and its labels and transforms are its
        // children.
        var loot = vd.LootRoomPrefab.AddComponent<ViewRoomLoot>();
        loot.LootValueLabel = new[] { add<TextMesh>("Loot Value", loot.transform) };
        loot.LootModelTransform = make("Loot Model", loot.transform).transform;
        loot.LootTransform = make("Loot", loot.transform).transform;
        add<ParticleSystem>("Sparkles", loot.LootTransform);

        var walls = add<ViewWalls>("Walls", myPrefabs);
        walls.Top = add<SpriteRenderer>("Ceiling", walls.transform);
        // markers returns four GameObjects named "Wall 0" to "Wall 3", and the walls keep only
        // their SpriteRenderers.
        walls.Sides = markers("Wall", 4, walls.transform).Select(w => w.GetComponent<SpriteRenderer>()).ToArray();
        walls.Open0 = new[] { sprite("Open 0") };
        walls.Open01 = new[] { sprite("Open 01") };
        walls.Open02 = new[] { sprite("Open 02") };
        walls.Open012 = new[] { sprite("Open 012") };
        walls.Open0123 = new[] { sprite("Open 0123") };
        vd.WallsPrefab = walls.gameObject;

        vd.GemNormal = new Material { name = "Gem Normal" };
        vd.GemUI = new Material { name = "Gem UI" };
        vd.GemGlow = new Material { name = "Gem Glow" };
        return vd;
    }

    static GameObject threeCardDialog(Transform parent)
    {
        var dialog = make("Three-Card Monte Dialog", parent, false);
        var monte = dialog.AddComponent<ViewThreeCardDialog>();
        monte.Title = add<Text>("Monte", dialog.transform);
        for (int k = 0; k < 3; k++)
        {
            monte.Cards[k] = rect("Card " + (k + 1), dialog.transform);
            // x = 100 * (k - 1) puts the cards at -100, 0 and 100, with the second card in the
            // middle.
            monte.Cards[k].transform.localPosition = new Vector3(100 * (k - 1), 0, 0);
            monte.CardText[k] = add<Text>("Card " + (k + 1) + " Face", monte.Cards[k].transform);
            monte.CardGemImage[k] = add<Image>("Card Gem", monte.Cards[k].transform);
            monte.CardLabels[k] = make("Card " + (k + 1) + " Label", dialog.transform);
        }
        monte.BestChoice = rect("Best Choice", dialog.transform);
        return dialog;
    }

    /// <summary>
    /// A wheel: a centre with its icon and countdown ring, and one slot per option.
    /// </summary>
    static PieMenu pieMenu(string name, Transform parent, int slots)
    {
        var menu = add<PieMenu>(name, parent);
        menu.Center = add<PieMenuCenter>("Center", menu.transform);
        // Table.choose taps this centre to open a closed wheel, so it needs a TapGesture.
        menu.Center.gameObject.AddComponent<TapGesture>();
        menu.Center.Icon = menu.Center.gameObject.AddComponent<Image>();
        menu.Center.Timer = add<Image>("Countdown", menu.Center.transform);
        // The countdown ring starts empty.
        menu.Center.Timer.fillAmount = 0;
        menu.Slots = new Image[slots];
        for (int k = 0; k < slots; k++)
        {
            menu.Slots[k] = add<Image>("Slot " + k, menu.transform);
            // Table.qOpen treats a wheel as open when any slot is active, and Table.choose taps
            // the active slot whose sprite has the requested name.
            menu.Slots[k].gameObject.AddComponent<TapGesture>();
        }
        return menu;
    }

    static GameObject room(string name)
    {
        var r = make(name, myPrefabs);
        // Each room template gets one light, which is handed to its ViewRoomLights.
        r.AddComponent<ViewRoomLights>().Lights = new[] { add<Light>("Light", r.transform) };
        return r;
    }

    static GameObject[] markers(string name, int count, Transform parent)
    {
        // Marker names count from 0, for example "Delta 0" and "Delta 1".
        return Enumerable.Range(0, count).Select(k => add<SpriteRenderer>(name + " " + k, parent).gameObject).ToArray();
    }

    static AudioClip[] clips(string name, int count)
    {
        // Clip names count from 1, unlike markers, so five Warning clips are "Warning 1" to
        // "Warning 5".
        return Enumerable.Range(1, count).Select(k => new AudioClip { name = name + " " + k }).ToArray();
    }

    static Vector3 seatPosition(int i)
    {
        // The seats are spaced evenly round a circle of radius 20: seat 0 is at angle 0, which
        // gives (20, 0, 0), and each next seat turns a further 2π / MAX_PLAYERS.
        float angle = i * 2 * Mathf.PI / Model.MAX_PLAYERS;
        return new Vector3(20 * Mathf.Cos(angle), 20 * Mathf.Sin(angle), 0);
    }

    static Sprite sprite(string name)
    {
        // The placeholder carries only a name, which is what Table matches wheel slots against.
        return new Sprite { name = name };
    }

    static GameObject rect(string name, Transform parent)
    {
        var go = make(name, parent);
        go.AddComponent<RectTransform>();
        return go;
    }

    static T add<T>(string name, Transform parent) where T : Component
    {
        // This makes a new active child of parent carrying one component of type T.
        return make(name, parent).AddComponent<T>();
    }

    static GameObject make(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object's local transform, so it starts at its parent's
        // origin.
        go.transform.SetParent(parent, false);
        // Objects made inactive stay hidden until something activates them.
        go.SetActive(active);
        return go;
    }
}
