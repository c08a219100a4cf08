/*
 * Drives one player's panel at a table position. It shows the option pie menu and reports choices
 * back through a stored callback, and it shows hand, chest and ingot counts. It also animates the
 * thief monkey, slides the catch mini-game in and out, shows an optional expected-value readout
 * from the game state, and shows end-of-game ribbons and achievements. Start hides every element,
 * and the other methods reveal them as the game calls in.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using flippant;

public class ViewPlayer : MonoBehaviour
{
    /// <summary>
    /// Index into the game state's players, also passed to the logic calls and callbacks.
    /// </summary>
    public int TablePosition;

    [Header("Game Elements")]
    public PieMenu OptionMenu;
    public GameObject HandIcon;
    public GameObject HandGemsText;
    public GameObject HandGemIcon;
    public Text ExpectedValue;
    public GameObject ChestIcon;
    public GameObject ChestMoneyText;
    public GameObject IgnotIcon;
    public GameObject IgnotCountText;

    [Header("Adventures")]
    public ViewMiniGameCatch CatchGame;
    public GameObject ThievingMonkey;

    [Header("Game Over Ribbon")]
    public GameObject PlaceRibbon;
    public GameObject AchievementTimid;
    public GameObject AchievementMostGemsLost;
    public GameObject AchievementHighestScore;
    public GameObject AchievementDeepestExplored;
    public GameObject AchievementBold;
    public GameObject AchievementSkynet;
    public GameObject AchievementPsychic;

    /// <summary>
    /// Whether the expected-value text is shown. Tapping the text toggles it.
    /// </summary>
    private bool myQShowExpectedValue;

    void Start()
    {
        // fade game elements
        OptionMenu.gameObject.SetActive(false);
        HandIcon.SetActive(false);
        HandGemsText.SetActive(false);
        HandGemIcon.SetActive(false);
        ThievingMonkey.SetActive(false);
        CatchGame.gameObject.SetActive(false);
        ChestIcon.SetActive(false);
        ChestMoneyText.SetActive(false);
        IgnotIcon.SetActive(false);
        IgnotCountText.SetActive(false);
        PlaceRibbon.SetActive(false);
        AchievementTimid.SetActive(false);
        AchievementMostGemsLost.SetActive(false);
        AchievementHighestScore.SetActive(false);
        AchievementDeepestExplored.SetActive(false);
        AchievementBold.SetActive(false);
        AchievementSkynet.SetActive(false);
        AchievementPsychic.SetActive(false);
        myQShowExpectedValue = false;
        ExpectedValue.text = string.Empty;
        ExpectedValue.GetComponent<TouchScript.Gestures.TapGesture>()
                     .Tapped += (object sender, EventArgs e) => { toggleExpectedValue(); };
    }

    /// <summary>
    /// A null list hides the menu. Otherwise the menu gets six icon slots, with slot 1 preset to
    /// the AI icon. Option i goes to slot (6 - i) % 6, so option 0 goes to slot 0, option 1 to slot
    /// 5 and option 2 to slot 4. BLANK options leave their slot unchanged.
    /// </summary>
    public void showOptions(List<Model.Options> options,
                            Action<int, Model.Options?> cb,
                            params float[] turnAngles)
    {
        if (options == null)
        {
            OptionMenu.gameObject.SetActive(false);
        }
        else
        {
            OptionMenu.gameObject.SetActive(true);
            View view = Logic.I.GameView;
            Sprite[] icons = new Sprite[] 
            {  
                null, view.OptionIcons[(int)Model.Options.AI_CONTROLLED], null, null, null, null 
            };
            for (int i = 0; i < options.Count; i++)
            {
                if (options[i] != Model.Options.BLANK)
                {
                    icons[(6 - i) % 6] = view.OptionIcons[(int)options[i]];
                }
            }
            OptionMenu.options(icons, optionMenuCb, turnAngles);

            // Stored for optionMenuCb, which maps a chosen slot back to an option.
            myOptions = options.ToArray();
            myCallback = cb;
        }
    }
    private Model.Options[] myOptions;
    private Action<int, Model.Options?> myCallback;

    public void optionMenuIcon(Sprite icon)
    {
        OptionMenu.currentIcon(icon);
    }

    /// <summary>
    /// Index -1 means no slot is chosen. A confirmed -1 reports NULL_SELECTION, and an unconfirmed
    /// -1 reports SELECTING, with a null option in both cases. Confirming slot 1 makes the player
    /// AI. Confirming any other slot makes the player human and reports myOptions[(6 - index) % 6],
    /// so slot 5 returns option 1. An unconfirmed slot other than -1 sends no callback and shows
    /// the BLANK icon.
    /// </summary>
    private void optionMenuCb(int index, bool qSelected)
    {
        View view = Logic.I.GameView;
        Model.Options opt = Model.Options.BLANK;

        if (index == -1)
        {
            if (qSelected)
            {
                opt = Model.Options.NULL_SELECTION;
                myCallback(TablePosition, null);
            }
            else
            {
                opt = Model.Options.SELECTING;
                myCallback(TablePosition, null);
            }
        }
        else if (index == 1 && qSelected)
        {
            opt = Model.Options.AI_CONTROLLED;
            Logic.I.setAsAI(TablePosition, true);
            myCallback(TablePosition, null);
        }
        else if (qSelected)
        {
            opt = Model.Options.NON_NULL_SELECTION;
            Logic.I.setAsAI(TablePosition, false);
            myCallback(TablePosition, myOptions[(6 - index) % 6]);
        }
        OptionMenu.currentIcon(view.OptionIcons[(int)opt]);
    }

    public void countdown(float duration)
    {
        OptionMenu.Center.countdownTimer(duration);
    }

    public void stopCountdown()
    {
        OptionMenu.Center.stopCountdown();
    }

    public void setInHand(int value)
    {
        // The icons show only for positive counts, but the text is always updated and the expected
        // value is refreshed.
        HandIcon.SetActive(value > 0);
        HandGemsText.SetActive(value > 0);
        HandGemIcon.SetActive(value > 0);
        HandGemsText.GetComponent<Text>().text = value.ToString();
        updateExpectedValue();
    }

    public void setInChest(int value)
    {
        ChestIcon.SetActive(value > 0);
        ChestMoneyText.SetActive(value > 0);
        ChestMoneyText.GetComponent<Text>().text = "$" + value;
    }

    public void setIgnot(int value)
    {
        IgnotIcon.SetActive(value > 0);
        IgnotCountText.SetActive(value > 0);
        IgnotCountText.GetComponent<Text>().text = "x" + value;
    }

    public void animateThievingMonkey()
    {
        ThievingMonkey.SetActive(true);
        // Moves the monkey in local coordinates from (-128, 64) through the origin to (128, 64)
        // over 1.5 seconds, then hides it.
        iTween.MoveTo(ThievingMonkey, iTween.Hash(
            "path", new Vector3[]
            {
                128 * Vector3.left + 64 * Vector3.up,
                Vector3.zero,
                128 * Vector3.right + 64 * Vector3.up
            },
            "movetopath", false,
            "islocal", true,
            "time", 1.5f,
            "easetype", iTween.EaseType.easeInOutSine,
            "oncomplete", (Action)(() =>
            {
                ThievingMonkey.SetActive(false);
            })
        ));                
    }

    public void showTossCatchMinigame(bool qVisible)
    {
        if (qVisible)
        {
            this.CatchGame.gameObject.SetActive(true);
            // The game starts 300 units below and rises to 100 above with an overshoot. The hand
            // gem and ingot icons are hidden while it plays.
            CatchGame.GetComponent<RectTransform>()
                     .localPosition = -300 * Vector3.up;
            CatchGame.GetComponent<RectTransform>()
                     .DOLocalMove(100 * Vector3.up, 1f)
                     .SetEase(Ease.OutBack);
            HandGemIcon.SetActive(false);
            IgnotIcon.SetActive(false);
        }
        else
        {
            // The game slides to the origin before it is deactivated. The icons hidden on showing
            // are not restored here.
            CatchGame.GetComponent<RectTransform>()
                     .DOLocalMove(Vector3.zero, 0.25f)
                     .SetEase(Ease.Linear)
                     .OnComplete(() =>
                     {
                         CatchGame.gameObject.SetActive(false);
                     });
        }
    }

    public void playTossCatch(List<ViewMiniGameCatch.TossedObject> tossedObjs, int difficulty)
    {
        this.CatchGame.startGame(tossedObjs, difficulty);
    }

    public void toggleExpectedValue()
    {
        myQShowExpectedValue = !myQShowExpectedValue;
        updateExpectedValue();
    }
    public void updateExpectedValue()
    {
        if (!myQShowExpectedValue)
        {
            ExpectedValue.text = string.Empty;
        }
        else
        {
            // An expected value of 2.5 shows as "+2.5" and -1.5 as "-1.5". The second line shows
            // (1 - LivingMultiverses) as a percentage with two decimals, so 0.75 gives "X:
            // 25.00%". The size tag is Unity rich text.
            float value = Logic.I.State.myPotentialPlayers[this.TablePosition].expectedValue();
            string strValue = (value >= 0) ? "+" : string.Empty;
            ExpectedValue.text = strValue + value.ToString("F1") + "\n" +
                "<size=20>X: " + ((1f - Logic.I.State.Dungeon.LivingMultiverses) * 100f).ToString("F2") + "%</size>";
        }
    }

    public void showRibbon(Sprite s, bool qLarge = true)
    {
        // Shows the place ribbon and removes the in-hand elements and the expected-value readout.
        PlaceRibbon.SetActive(true);
        PlaceRibbon.GetComponent<Image>().sprite = s;

        // remove game elements
        HandIcon.SetActive(false);
        HandGemsText.SetActive(false);
        HandGemIcon.SetActive(false);
        ExpectedValue.gameObject.SetActive(false);
    }

    public void showAchievements(bool qTimid, bool qMostLost, bool qHighestScore, bool qDeepestExplored, bool qBold, bool qSkynet, bool qPsychic)
    {
        AchievementTimid.SetActive(qTimid);
        AchievementMostGemsLost.SetActive(qMostLost);
        AchievementHighestScore.SetActive(qHighestScore);
        AchievementDeepestExplored.SetActive(qDeepestExplored);
        AchievementBold.SetActive(qBold);
        AchievementSkynet.SetActive(qSkynet);
        AchievementPsychic.SetActive(qPsychic);
    }
}
