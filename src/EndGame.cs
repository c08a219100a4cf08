using System.Linq;
using UnityEngine;

/// <summary>
/// Last step of a game: the statistics are saved, then every seat gets its place ribbon (ties
/// share a place) and its achievements.
/// </summary>
public class EndGame : ControlEvent {

    public override void Do(Control c) {
        Logic.I.State.TheStats.save();
    }

    public override float Act(bool qUndo = false) {
        if (qUndo) { return 0; }

        Model m = Logic.I.State;
        View v = Logic.I.GameView;

        int highestScore = m.Players.Max(p => p.InChest);
        int mostLost = m.Players.Max(p => p.GemsTaken);
        int deepest = m.Players.Max(p => p.DeepestExplored);
        int shallowest = m.Players.Min(p => p.DeepestExplored);
        int mostScared = m.Players.Max(p => p.ScaredCount);
        int mostPsychic = m.Players.Max(p => p.PerfectlyTimedExits);

        foreach (Player p in m.Players) {
            // Competition ranking: a seat's place is one more than the seats with a larger chest.
            int place = 1 + m.Players.Count(o => o.InChest > p.InChest);
            ViewPlayer pa = v.at(p.TablePos);
            pa.showRibbon(v.PlaceRibbons[place - 1], place == 1);

            // A figure of 0 earns none of the "most" awards.
            pa.showAchievements(
                p.DeepestExplored == shallowest,
                p.GemsTaken == mostLost && mostLost > 0,
                p.InChest == highestScore && highestScore > 0,
                p.DeepestExplored == deepest && deepest > 0,
                p.ScaredCount == mostScared && mostScared > 0,
                p.QAI && p.InChest == highestScore && highestScore > 0,
                p.PerfectlyTimedExits == mostPsychic && mostPsychic > 0);
        }

        return 0;
    }
}
