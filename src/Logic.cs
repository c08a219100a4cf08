using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using BUtility;
using System.Linq;
using UniExtensions.Async;
using UnityEngine.UI;
using UniExtensions;

public class Logic : Control {
    public static Logic I;

    public Model State;
    public ViewMainMenu MainMenuView;
    public View GameView;
    public int NumPlayers;
    ExtCoroutine myDelay;

    public Logic() { }

    protected override void Start() {
        base.Start();
        I = this;

        // Even build indexes count as title scenes; e.g. index 0 is a title, index 1 a game.
        beginGame(SceneManager.GetActiveScene().buildIndex % 2 == 0);
    }

    void beginGame(bool qTitle) {
        if (qTitle) {
            QCanSave = true;
            addEvent(new InitializeLogic());
        } else {
            // With saving off in the game scene, the history written on the title stays as stored;
            // it is replayed before StartGame is queued.
            QCanSave = false;
            reprocessEvents(load("autosave"));
            addEvent(new StartGame());
        }
    }

    public override void OnEventsReprocessed() {

    }

    public void markPositionBusy(int tablePos) {
        State.myPotentialPlayers[tablePos].QBusy = true;
        MainMenuView.PlayButton.setActive(false);
    }

    public void startGame(int level) {
        SceneManager.LoadScene(level);
    }

    public void populateStats(Text area) {
        area.text = State.TheStats.toText(null);
    }

    public static void resetStats() {
        Debug.Log("Resetting stats...");
        Statistics.reset();
    }

    public void setOption(int tablePos, Model.Options? optionSelected) {
        var p = State.at(tablePos);
        // WATCHFUL only records the time and leaves the selection and busy flag alone.
        if (optionSelected.HasValue && optionSelected.Value == Model.Options.WATCHFUL) {
            p.WatchfulTime = Time.time;
            return;
        }

        p.SelectedOption = optionSelected;
        // A null option marks the player busy again.
        p.QBusy = !optionSelected.HasValue;

        if (!p.QBusy) {
            GameView.changeIcon(p.TablePos, Model.Options.NON_NULL_SELECTION);
        }

        // The countdown starts only when every player is AI, outside, or has a confirmed choice;
        // any other state cancels a running countdown.
        if (State.Players.All(ap => ap.QAI || !ap.QInside || (!ap.QBusy && ap.SelectedOption.HasValue))) {
            forceDelayStart();
        } else {
            cancelDelayStart();
        }
    }

    void cancelDelayStart() {
        if (myDelay != null) {
            myDelay.Abort();
            myDelay = null;
            foreach (var pa in GameView.PlayerAreas.Where(pa => pa != null)) {
                pa.stopCountdown();
            }
        }
    }

    public void forceDelayStart() {
        // A running countdown is aborted and its visuals stopped, so the new one starts from 1.5
        // s.
        if (myDelay != null) {
            cancelDelayStart();
        }
        myDelay = new ExtCoroutine(delayStart());
        StartCoroutine(myDelay.GetEnumerator());
    }

    public IEnumerator delayStart() {

        foreach (var pc in I.State.Players) {
            if (pc.QInside) {
                I.GameView.at(pc.TablePos).countdown(1.5f);
            }
        }

        yield return new WaitForSeconds(1.5f);

        var pe = new PostExecute();
        foreach (var p in I.State.Players) {
            if (p.QInside) {
                if (p.QAI) { p.think(); }
                // AI players choose in think before their option is read.
                pe.SelectedOptions[p.TablePos] = p.SelectedOption.Value;
            }
        }

        addEvent(pe);
    }

    public void setAsAI(int tablePos, bool qAI = true) {
        var p = State.at(tablePos);
        p.QAI = qAI;
        p.QBusy = false;
        if (qAI) {
            GameView.changeIcon(p.TablePos, Model.Options.AI_CONTROLLED);
        }
    }

    public int currentLootValue() {
        // E.g. SoldLoot 7 and NumPlayers 8: 7/3 floors to 2 coins, value 3, the table caps at 6,
        // result 18.
        int numCoins = Mathf.FloorToInt(State.SoldLoot / 3f);
        int prospectiveValue = 1 + numCoins;
        int tableSize = Mathf.Min(NumPlayers, 6);

        return tableSize * prospectiveValue;
    }

    public void exitToMainMenu(int level) {
        Application.LoadLevel(level);
    }

    public void exitApplication() {
        Application.Quit();
    }
}
