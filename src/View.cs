using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game scene's view: the seat panels and tokens round the table, the dungeon, the spider and
/// the dialogs. The events drive it through Logic.GameView.
/// </summary>
public class View : MonoBehaviour
{
    [Header("Seats")]
    public ViewPlayer[] PlayerAreas = new ViewPlayer[Model.MAX_PLAYERS];
    public ViewPlayerToken[] myPlayerTokens = new ViewPlayerToken[Model.MAX_PLAYERS];

    [Header("Board")]
    public ViewDungeon Dungeon;
    public GameObject TheSpider;
    public Canvas OverlayCanvas;
    public Text DungeonValue;
    public Text GemShareText;
    public Text LairOddsText;

    [Header("Dialogs")]
    public GameObject ThreeCardMonteDialog;
    public GameObject AdventureDialog;
    public Text AdventureDialogLabel;
    public GameObject MonkeyDialog;
    public GameObject TutorialDialog;

    /// <summary>
    /// Indexed by (int)Model.Options.
    /// </summary>
    [Header("Icons")]
    public Sprite[] OptionIcons;
    /// <summary>
    /// The end-of-game ribbons, first place first.
    /// </summary>
    public Sprite[] PlaceRibbons;

    /// <summary>
    /// Tokens wait at the camp, one cell left of the entrance.
    /// </summary>
    private static Vector3 CAMP = new Vector3(-6, 0, 0);

    public ViewPlayer at(int tablePos)
    {
        return PlayerAreas[tablePos];
    }

    public void changeIcon(int tablePos, Model.Options icon)
    {
        at(tablePos).optionMenuIcon(OptionIcons[(int)icon]);
        myPlayerTokens[tablePos].replaceIcon(OptionIcons[(int)icon]);
    }

    /// <summary>
    /// Null options hide the seat's wheel; a pick goes to Logic.setOption.
    /// </summary>
    public void showOptions(int tablePos, List<Model.Options> options, params float[] turnAngles)
    {
        at(tablePos).showOptions(options, Logic.I.setOption, turnAngles);
    }

    public void setDungeonValue(int value)
    {
        DungeonValue.text = value.ToString();
    }

    /// <summary>
    /// Only the seats in this game get a panel and a token.
    /// </summary>
    public void initializePlayerAreas(Model m)
    {
        for (int i = 0; i < Model.MAX_PLAYERS; i++)
        {
            Player p = m.at(i);
            PlayerAreas[i].gameObject.SetActive(p != null);
            myPlayerTokens[i].gameObject.SetActive(p != null);
            if (p == null) continue;

            PlayerAreas[i].setInHand(p.InHand);
            PlayerAreas[i].setInChest(p.InChest);
            changeIcon(i, p.QAI ? Model.Options.AI_CONTROLLED : Model.Options.BLANK);
        }
    }

    public void campPlayers(Model m)
    {
        foreach (Player p in m.Players)
        {
            ViewPlayerToken token = myPlayerTokens[p.TablePos];
            token.transform.position = CAMP + seatOffset(p.TablePos);
            token.showLine(true, PlayerAreas[p.TablePos].transform);
        }
    }

    public void advance(int tablePos, Grid room)
    {
        myPlayerTokens[tablePos].moveTo(0, 1.5f, roomPosition(room) + seatOffset(tablePos));
    }

    /// <summary>
    /// The token walks back through the rooms it visited to the camp.
    /// </summary>
    public void retreat(int tablePos, float time)
    {
        List<Vector3> path = Logic.I.State.at(tablePos).Visited
            .Select(r => roomPosition(r.Pos) + seatOffset(tablePos)).Reverse().ToList();
        path.Add(CAMP + seatOffset(tablePos));
        myPlayerTokens[tablePos].moveTo(0, time, path.ToArray());
    }

    public void showRoom(ModelRoom room)
    {
        Dungeon.buildFromModel(room);
    }

    public void updateRoom(Grid room)
    {
        Dungeon.updateRoom(Logic.I.State.Dungeon.roomAt(room), Logic.I.NumPlayers);
    }

    public void swapEntrance()
    {
        Dungeon.swapEntrance();
    }

    public void setStats(float gemShare, float lairOdds)
    {
        GemShareText.text = gemShare.ToString("F1");
        LairOddsText.text = (100f * lairOdds).ToString("F0") + "%";
    }

    /// <summary>
    /// Null hides the dialog.
    /// </summary>
    public void adventureDialogText(string text)
    {
        AdventureDialog.SetActive(text != null);
        if (text != null) AdventureDialogLabel.text = text;
    }

    public void monkeyAdventureDialog(bool qOpen)
    {
        MonkeyDialog.SetActive(qOpen);
    }

    /// <summary>
    /// Opening deals the part's cards and shuffles them; closing flips them back.
    /// </summary>
    public void threeCardMonteDialog(bool qOpen, int part = 1)
    {
        ViewThreeCardDialog dialog = ThreeCardMonteDialog.GetComponent<ViewThreeCardDialog>();
        if (qOpen)
        {
            ThreeCardMonteDialog.SetActive(true);
            dialog.initDialog(part);
            dialog.doTheMonte();
        }
        else if (ThreeCardMonteDialog.activeSelf)
        {
            dialog.flipBack();
        }
    }

    public void openingTutorialDialog(bool qOpen)
    {
        TutorialDialog.SetActive(qOpen);
    }

    public static Vector3 roomPosition(Grid g)
    {
        return new Vector3(g.X * 6, g.Y * 6, 0);
    }

    /// <summary>
    /// Seats stand in a small ring inside a room so their tokens don't cover each other.
    /// </summary>
    static Vector3 seatOffset(int tablePos)
    {
        float angle = tablePos * 2 * Mathf.PI / Model.MAX_PLAYERS;
        return 1.5f * new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
    }
}
