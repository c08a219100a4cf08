using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// How an AI seat behaves: Attention from 0 (distracted) to 1 (sharp).
/// </summary>
public class AI {
    public float Attention = Random.value;
}

/// <summary>
/// One seat at the table: its setup flags, its choice for the current step, what it holds and the
/// figures the end of the game rewards.
/// </summary>
public class Player {
    public int TablePos;
    public bool QAI;
    public bool QPlaying;
    public bool QBusy;
    public bool QInside;
    public bool QInMinigame;
    public AI AI = new AI();

    public float WatchfulTime;
    public Model.Options? SelectedOption;
    public List<Model.Options> SelectableOptions = new List<Model.Options>();
    public List<ModelRoom> Visited = new List<ModelRoom>();

    public int InHand;
    public int InChest;
    public int LockedInMoves;
    public int SharePower;
    public int LittlePeopleQueens;
    public int LittlePeopleChanglings;

    public int ScaredCount;
    public int GemsTaken;
    public int DeepestExplored;
    public int PerfectlyTimedExits;
    public int CaughtGems;
    public int CaughtCoins;

    /// <summary>
    /// The room the player is in, or left from: the last one visited.
    /// </summary>
    public ModelRoom room() {
        return Visited[Visited.Count - 1];
    }

    /// <summary>
    /// Expected gain of staying one more room: the gems a room ahead, shared by the players inside,
    /// when no lair comes, less the hand that a lair would take.
    /// </summary>
    public float expectedValue() {
        ModelDungeon d = Logic.I.State.Dungeon;
        int inside = Mathf.Max(1, Logic.I.State.Players.Count(p => p.QInside));
        return (1f - d.LairOdds) * d.GemShare / inside - d.LairOdds * InHand;
    }

    /// <summary>
    /// The AI's pick: LEAVE when offered and the room has reached the rumored leave point or
    /// staying is expected to lose; otherwise one of the other offered options.
    /// </summary>
    public void think() {
        var others = SelectableOptions.Where(o => o != Model.Options.LEAVE).ToList();
        bool qLeave = SelectableOptions.Contains(Model.Options.LEAVE) &&
            (room().Depth >= Logic.I.State.Dungeon.RumorLeave || expectedValue() < 0);
        SelectedOption = qLeave ? Model.Options.LEAVE : others[Random.Range(0, others.Count)];
    }
}
