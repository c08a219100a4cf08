// The game scene's jobs (4, 6, 8-12) and the rules they rest on, played through the host's
// touches on hand-laid dungeons (see TestTable).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static TestTable;
using A = Model.Adventures;
using T = ModelRoom.RoomType;

/// <summary>
/// Helpers built on TestTable's command runner: they turn seats and options into run commands, or
/// read a rule straight from the model, and return what run shows.
/// </summary>
static class G
{
    /// <summary>
    /// The given seats pick the same option, in that order.
    /// </summary>
    public static string all(string option, params int[] seats) =>
        run(seats.Select(s => "pick " + s + " " + option).ToArray());

    /// <summary>
    /// Seat numbers from 0 to n - 1, for example seats(3) gives {0, 1, 2}, matching the order in
    /// which the seats were set up.
    /// </summary>
    public static int[] seats(int n) => Enumerable.Range(0, n).ToArray();

    /// <summary>
    /// As TestTable.play, on another fixed seed: for rooms whose random draw picks the branch.
    /// </summary>
    public static void play(int seed, params string[] kinds)
    {
        // Every seat must be set before the "play" command, so the loop runs between start and
        // play.
        start(seed);
        // Seat i takes the i-th kind, so play(4, "human", "ai") makes seat 0 human and seat 1 an
        // AI.
        for (int i = 0; i < kinds.Length; i++) run("seat " + i + " " + kinds[i]);
        run("play");
    }

    /// <summary>
    /// What a gem room of that card holds at that bravery, by the model's own rule.
    /// </summary>
    public static int gemsFor(int cardId, int bravery)
    {
        // The room is a throwaway that is never added to a dungeon, so the expected amount comes
        // from setGems itself rather than from a fixed number.
        var r = new ModelRoom { CardId = cardId };
        r.setGems(bravery);
        return r.Gems;
    }

    /// <summary>
    /// Checks a laid-out dungeon's graph: each room sits on its own grid cell, the first room is
    /// the only one with no predecessor, each back link has a matching forward link, and linked
    /// rooms are one grid step apart.
    /// </summary>
    public static void linked(ModelDungeon d)
    {
        // The count of distinct (X, Y) pairs equals the room count only when no two rooms share a
        // cell.
        Assert.Equal(d.Rooms.Count, d.Rooms.Select(r => (r.Pos.X, r.Pos.Y)).Distinct().Count());
        Assert.Empty(d.Rooms[0].PrevRooms);
        foreach (var r in d.Rooms.Skip(1))
        {
            Assert.NotEmpty(r.PrevRooms);
            foreach (var p in r.PrevRooms)
            {
                Assert.Contains(r, p.NextRooms);
                // A Manhattan distance of exactly 1 rules out diagonal links and links to the same
                // cell: (2, 3) to (2, 4) passes, (2, 3) to (3, 4) fails.
                Assert.Equal(1, Math.Abs(p.Pos.X - r.Pos.X) + Math.Abs(p.Pos.Y - r.Pos.Y));
            }
        }
    }
}

/// <summary>
/// Runs BuildDungeon's steps one at a time in the order addRooms, shuffleRooms, labelRooms,
/// layoutRooms, and checks what each step leaves behind.
/// </summary>
public class DungeonBuildingTests
{
    /// <summary>
    /// Resets the table and the adventure generator, then makes a model whose TheAdventures[i] is
    /// dungeon i's adventure and whose players are the first three potential players.
    /// </summary>
    static Model model(params A[] adventures)
    {
        start();
        AdventureGenerator.resetAdventureGenerator();
        var m = new Model { TheAdventures = adventures.ToList() };
        m.Players = m.myPotentialPlayers.Take(3).ToList();
        return m;
    }

    [Fact]
    public void BuildsTheRoomSetShuffledLabelledAndLaidOut()
    {
        var m = model(A.Banker, A.Mushroom, A.Rumor, A.LittlePeople, A.DealWithDevil);
        var build = new BuildDungeon();
        for (int id = 0; id < 5; id++)
        {
            // The loot count grows with the dungeon id: id 0 gets 3 loot rooms and id 4 gets 7.
            m.DungeonId = id;
            m.UndiscoveredLoot = 3 + id;
            var d = new ModelDungeon();
            build.addRooms(m, d);
            Assert.Equal(15, d.Rooms.Count(r => r.Type == T.GEM));
            Assert.Equal(m.UndiscoveredLoot, d.Rooms.Count(r => r.Type == T.LOOT));
            var hazards = d.Rooms.Where(r => r.Type == T.WARNING).GroupBy(r => r.Id).OrderBy(g => g.Key).ToList();
            // Hazard ids run 0..3 on even dungeon ids and 0..4 on odd ones, so id 0 has 4 hazards
            // and id 1 has 5.
            Assert.Equal(Enumerable.Range(0, 4 + id % 2), hazards.Select(h => h.Key));
            // The first min(id, 4) hazards have two cards and the rest have three. At id 2,
            // hazards 0 and 1 have two cards and hazards 2 and 3 have three; at id 4, all four
            // have two.
            Assert.All(hazards, h => Assert.Equal(h.Key < Math.Min(id, 4) ? 2 : 3, h.Count()));
            var adventures = d.Rooms.Where(r => r.Type == T.ADVENTURE).ToList();
            Assert.All(adventures, r => Assert.Equal(m.TheAdventures[id], r.Adventure));
            // Mushroom (id 1) and LittlePeople (id 3) get six adventure rooms each; the other
            // adventures get three.
            Assert.Equal(m.TheAdventures[id] is A.Mushroom or A.LittlePeople ? 6 : 3, adventures.Count);

            build.shuffleRooms(m, d);
            // The entrance is still a gem room after shuffling.
            Assert.Equal(T.GEM, d.Rooms[0].Type);

            // Labels, worked out again from the rules: a hazard's first card warns at the count of
            // hazards seen before it, its second is deadly and the room before it the perfect exit.
            build.labelRooms(m, d);
            // Walks from the entrance until some hazard id appears a second time; that room is the
            // first deadly one, and the walk stops there.
            var seen = new HashSet<int>();
            int deadly = -1;
            for (int i = 0; deadly < 0; i++)
            {
                var r = d.Rooms[i];
                Assert.Equal(i, r.Depth);
                if (r.Type != T.WARNING) continue;
                // seen.Add returns false only for a repeated hazard, and that repeat must be the
                // deadly card.
                if (seen.Add(r.Id)) { Assert.Equal(seen.Count - 1, r.WarningLevel); Assert.False(r.QDanger); }
                else { Assert.True(r.QDanger); deadly = i; }
            }
            // Only these single rooms carry the marks: the later second cards of other hazards are
            // not marked deadly, and no other room is marked as the perfect exit.
            Assert.Equal(new[] { d.Rooms[deadly - 1] }, d.Rooms.Where(r => r.QTimedPerfectly));
            Assert.Equal(new[] { d.Rooms[deadly] }, d.Rooms.Where(r => r.QDanger));

            build.layoutRooms(m, d);
            // The entrance's coordinates sum to 0, as they do at (0, 0).
            Assert.Equal(0, d.Rooms[0].Pos.X + d.Rooms[0].Pos.Y);
            G.linked(d);
            // With no ferry or sphinx in these dungeons, the layout is one chain: each room's only
            // predecessor is the room before it in the list.
            for (int i = 1; i < d.Rooms.Count; i++) Assert.Equal(new[] { d.Rooms[i - 1] }, d.Rooms[i].PrevRooms);
        }
    }

    [Fact]
    public void FerryGetsItsLakeAndTheSphinxForksJoinAgain()
    {
        var m = model(A.Sphinx);
        var build = new BuildDungeon();
        var d = new ModelDungeon();
        // Seven rooms laid by hand. Both warnings have id 0, so the second one, which follows the
        // sphinx, becomes deadly once labelled.
        d.Rooms.AddRange(new[] { gems(), warning(0), adventure(A.TwoGemsStayWithPrice), gems(), adventure(A.Sphinx), warning(0), gems() });
        build.labelRooms(m, d);
        // Layout runs after labelling and adds three rooms, a lake after the ferry and two forks
        // after the sphinx. That gives ten rooms: 0 gems, 1 warning, 2 ferry, 3 lake, 4 gems, 5
        // sphinx, 6 and 7 the forks, 8 the deadly warning, 9 gems.
        build.layoutRooms(m, d);

        var (ferry, lake, sphinx, fa, fb, after) = (d.Rooms[2], d.Rooms[3], d.Rooms[5], d.Rooms[6], d.Rooms[7], d.Rooms[8]);
        Assert.Equal(10, d.Rooms.Count);
        // The lake copies the ferry's Part and Depth, so it stands level with the ferry rather
        // than one room deeper.
        Assert.Equal((A.LakeCrossingNoChoice, ferry.Part, ferry.Depth), (lake.Adventure, lake.Part, lake.Depth));
        Assert.Equal(new[] { lake }, ferry.NextRooms);
        // The lake leads on to the gem room that followed the ferry in the hand-laid list.
        Assert.Equal(new[] { d.Rooms[4] }, lake.NextRooms);

        Assert.Equal((A.SphinxA, A.SphinxB), (fa.Adventure, fb.Adventure));
        Assert.Equal(new[] { fa, fb }, sphinx.NextRooms);
        Assert.Equal(new[] { after }, fa.NextRooms);
        Assert.Equal(new[] { after }, fb.NextRooms);
        Assert.Equal(new[] { fa, fb }, after.PrevRooms);
        Assert.True(after.QDanger);
        // The sphinx stood before the deadly card: its perfect-exit mark passes to both forks.
        Assert.Equal(new[] { fa, fb }, d.Rooms.Where(r => r.QTimedPerfectly));
        G.linked(d);
    }
}

public class PayoutTests
{
    [Fact]
    public void GemRoomSplitsBySharePowerAndKeepsTheRest()
    {
        play("human", "human", "human");
        // A joint STAY moves the seats from the entrance into room 1, gems(14). The deadly card is
        // the second warning(0), at index 4.
        dungeon(gems(), gems(14), warning(1), warning(0), warning(0), gems());
        int[] power = { -2, 0, 2 };
        int[] hands = new int[3];
        for (int s = 0; s < 3; s++) { M.at(s).SharePower = power[s]; hands[s] = M.at(s).InHand; }

        G.all("STAY", G.seats(3));
        int total = G.gemsFor(14, 3);
        int weights = power.Sum(p => 1 << (p + 2));   // 1, 4, 16 for -2, 0, 2
        int paid = 0;
        for (int s = 0; s < 3; s++)
        {
            // Each share is floored. If the total were 30, the seats would get 30·1/21 = 1,
            // 30·4/21 = 5 and 30·16/21 = 22, paying 28 and leaving 2.
            int earn = total * (1 << (power[s] + 2)) / weights;
            Assert.Equal(hands[s] + earn, M.at(s).InHand);
            paid += earn;
        }
        // Flooring must leave something over here; otherwise the check that the room keeps the
        // rest would prove nothing.
        Assert.True(total > paid);
        Assert.Equal(total - paid, M.Dungeon.Rooms[1].Gems);
        noErrors();
    }

    [Fact]
    public void QueensPayAndChangelingsTakeNoMoreThanHandAndEarnings()
    {
        play("human", "human", "human");
        dungeon(gems(), gems(4), warning(1), warning(0), warning(0), gems());
        M.at(0).LittlePeopleQueens = 2;
        M.at(1).LittlePeopleChanglings = 3; M.at(1).InHand = 1;
        M.at(2).LittlePeopleChanglings = 1; M.at(2).InHand = 4;
        int[] hands = G.seats(3).Select(s => M.at(s).InHand).ToArray();

        G.all("STAY", G.seats(3));
        // With no share power set, the three stayers get equal shares of total / 3.
        int total = G.gemsFor(4, 3), earn = total / 3;
        Assert.True(earn > 0);
        // Seat 0 gets its share plus one gem for each of its two queens.
        Assert.Equal(hands[0] + earn + 2, M.at(0).InHand);
        Assert.Equal(0, M.at(1).InHand);                      // 3 changelings, only 1 + earn to take
        // Seat 2's single changeling takes one gem.
        Assert.Equal(hands[2] + earn - 1, M.at(2).InHand);
        Assert.Equal(total - 3 * earn, M.Dungeon.Rooms[1].Gems);  // queens' gems don't come from the room
        noErrors();
    }
}

public class LeavingTests
{
    [Fact]
    public void LeaversShareTheWayOutSellLootAndBankTheirHand()
    {
        play("human", "human", "human", "human");
        // The deadly card is the second warning(0), at index 5, so room 4 is the perfect exit. The
        // first STAY takes everyone into the loot room.
        var d = dungeon(gems(13), loot(), gems(12), warning(0), gems(), warning(0), gems());
        G.all("STAY", G.seats(4));
        var seat0 = M.at(0);
        int hand = seat0.InHand, left = d.Rooms[0].Gems, lootValue = d.Rooms[1].Value;
        Assert.True(left > 0 && lootValue > 0);

        // One of four leaves: fewer than a third, so bravery drops.
        run("pick 0 LEAVE");
        G.all("STAY", 1, 2, 3);
        // A lone leaver takes everything on its way: its hand, room 0's leftover gems and the full
        // value of the loot.
        Assert.Equal(hand + left + lootValue, seat0.InChest);
        Assert.Equal(0, seat0.InHand);
        Assert.Equal((0, 0, 1), (d.Rooms[0].Gems, d.Rooms[1].Value, M.SoldLoot));
        Assert.Equal(3, d.Bravery);
        // Room 1 is not the room before the deadly card, so no perfect exit is counted.
        Assert.Equal(0, seat0.PerfectlyTimedExits);

        // Three leave together from the room before the deadly card: bravery holds, the gems left
        // on the way are shared floored, and each exit is perfectly timed.
        G.all("STAY", 1, 2, 3);
        // Together with the step before, this takes seats 1 to 3 through rooms 2 and 3 into room
        // 4, the perfect exit.
        G.all("STAY", 1, 2, 3);
        Assert.True(M.at(1).room().QTimedPerfectly);
        // The gems on the way are whatever rooms 0 to 4 still hold after the earlier payouts and
        // seat 0's take.
        int onTheWay = d.Rooms.Take(5).Sum(r => r.Gems);
        // The test needs both a nonzero share and a remainder, so that both the flooring and the
        // leftover are checked.
        Assert.True(onTheWay / 3 > 0 && onTheWay % 3 > 0);
        int[] hands = new[] { 1, 2, 3 }.Select(s => M.at(s).InHand + M.at(s).InChest).ToArray();
        G.all("LEAVE", 1, 2, 3);
        for (int s = 1; s <= 3; s++)
        {
            Assert.Equal(hands[s - 1] + onTheWay / 3, M.at(s).InChest);
            Assert.Equal(1, M.at(s).PerfectlyTimedExits);
        }
        // The remainder stays in the rooms. For example, 10 gems on the way gives 3 to each leaver
        // and leaves 1 behind.
        Assert.Equal(onTheWay % 3, d.Rooms.Take(5).Sum(r => r.Gems));
        Assert.Equal(3, d.Bravery);
        noErrors();
    }
}

public class AdventureTests
{
    [Fact]
    public void BankerTurnsFourGemsIntoThreeCoins()
    {
        play("human");
        dungeon(gems(), adventure(A.Banker), warning(1), warning(0), warning(0), gems());
        M.at(0).InHand = 5;
        Assert.Contains("seat 0 wheel: LEAVE, AI_CONTROLLED, BANKER_A, STAY", run("pick 0 STAY"));  // 5 pays only A
        run("pick 0 BANKER_A");
        // Four gems leave the hand (5 - 4 = 1), three coins go to the chest, and the profit stat
        // grows by 4 - 3 = 1.
        Assert.Equal((1, 3, 1), (M.at(0).InHand, M.at(0).InChest, M.TheStats.BankersProfit));
        noErrors();
    }

    [Fact]
    public void FerryChargesItsFareAndTheLakeCarriesEveryoneOn()
    {
        play("human");
        var d = dungeon(gems(), adventure(A.TwoGemsStayWithPrice), warning(1), warning(0), warning(0), gems());
        int hand = M.at(0).InHand;
        string shown = run("pick 0 STAY");
        // The fare falls as Part rises: Part 1 gives a fare of 4, Part 2 a fare of 3.
        int fare = 5 - d.Rooms[1].Part;
        Assert.Contains("I can ferry you across the lava for " + fare + " gems each.", shown);
        Assert.Contains("seat 0 wheel: LEAVE, AI_CONTROLLED, STAY_FOR_" + fare, shown);
        Assert.Equal(hand + fare, M.at(0).InHand);   // the ferry room holds one fare per player

        run("pick 0 STAY_FOR_" + fare);
        // Paying gives the fare back, and this single pick carries the seat through the lake, now
        // at index 2, into room 3.
        Assert.Equal(hand, M.at(0).InHand);
        Assert.Equal(new[] { d.Rooms[0], d.Rooms[1], d.Rooms[2], d.Rooms[3] }, M.at(0).Visited);
        Assert.Equal(A.LakeCrossingNoChoice, d.Rooms[2].Adventure);
        Assert.Equal(1, M.TheStats.LavaLakesCrossed);
        // The seat is asked again at room 3, since the lake offers no choice of its own.
        Assert.True(V.at(0).OptionMenu.gameObject.activeSelf);
        noErrors();
    }

    [Fact]
    public void SunAndMoonButtonsGiveAndTakeTwicePart()
    {
        play("human", "human");
        var d = dungeon(gems(), adventure(A.CashDispensingButton), adventure(A.CashDispensingButton), warning(1), warning(0), warning(0), gems());
        M.at(0).InHand = M.at(1).InHand = 5;
        Assert.Contains("One gives 2 gems, the other takes the same.", G.all("STAY", 0, 1));
        // Cloned so these payouts are kept even if the model rewrites the array when the next
        // button room is entered.
        int[] pay = (int[])M.Dungeon.TransientPayouts.Clone();
        Assert.Equal(new[] { -2, 2 }, pay.OrderBy(p => p));
        run("pick 0 BUTTON_A", "pick 1 BUTTON_B");
        // pay[0] goes to seat 0, which pressed A, and pay[1] goes to seat 1, which pressed B.
        Assert.Equal((5 + pay[0], 5 + pay[1]), (M.at(0).InHand, M.at(1).InHand));
        Assert.Equal((1, 1), (M.TheStats.SunPeople, M.TheStats.MoonPeople));

        // In the next button room a loss bigger than the hand empties it, and the hand shows it.
        pay = M.Dungeon.TransientPayouts;
        M.at(0).InHand = M.at(1).InHand = 1;
        run("pick 0 BUTTON_A", "pick 1 BUTTON_B");
        // A hand of 1 that loses 2 would drop to -1; it is held at 0 instead.
        Assert.Equal((Math.Max(0, 1 + pay[0]), Math.Max(0, 1 + pay[1])), (M.at(0).InHand, M.at(1).InHand));
        // Each seat's hand text must show the clamped value, not the raw sum.
        Assert.All(G.seats(2), s => Assert.Equal(M.at(s).InHand.ToString(), V.at(s).HandGemsText.GetComponent<UnityEngine.UI.Text>().text));
        noErrors();
    }

    [Fact]
    public void ThreeCardMonteShufflesAndPaysThePickedCard()
    {
        play("human");
        dungeon(gems(), adventure(A.ThreeCardMonte), warning(1), warning(0), warning(0), gems());
        M.at(0).InHand = 5;
        // "wait 3" lets the dialog's shuffle play out before the card positions are read.
        string shown = run("pick 0 STAY", "wait 3");
        var monte = V.ThreeCardMonteDialog.GetComponent<ViewThreeCardDialog>();
        Assert.Contains("Monte: Keep your eye / on the prize!", shown);
        Assert.Equal("To stay, pick a\ncard... any card.", monte.Title.text);
        // The card standing in slot n shows the prize value(n) pays.
        int[] values = new int[3];
        for (int n = 0; n < 3; n++)
        {
            // Slot n sits at x = 100·(n - 1), so slots 0, 1 and 2 are at -100, 0 and 100, and
            // exactly one card must stand at each.
            int k = Enumerable.Range(0, 3).Single(c => Mathf.Approximately(monte.Cards[c].transform.localPosition.x, 100 * (n - 1)));
            string face = monte.CardText[k].text;
            // The face's second line holds the amount, which is negative unless the face starts
            // with "Win". For example, "Win\n2" gives 2.
            values[n] = int.Parse(face.Split('\n')[1].Trim()) * (face.StartsWith("Win") ? 1 : -1);
            Assert.Equal(values[n], monte.value(n));
        }
        Assert.Equal(new[] { 0, 1, 2 }, values.OrderBy(v => v));
        int best = Array.IndexOf(values, 2);
        // CARD_ names count from 1, so slot 0 is CARD_1. The best card pays 2, taking the hand
        // from 5 to 7.
        run("pick 0 CARD_" + (best + 1));
        Assert.Equal(7, M.at(0).InHand);
        noErrors();
    }

    [Fact]
    public void SphinxForksPayTheirCoinsAndTheRestToVisitorsWhoLeave()
    {
        play("human", "human", "human", "human");
        var d = dungeon(gems(2), adventure(A.Sphinx), warning(1), warning(0), warning(0), gems());
        Assert.Contains("seat 0 wheel: LEAVE, AI_CONTROLLED, SPHINX_B, SPHINX_A", G.all("STAY", G.seats(4)));
        run("pick 0 SPHINX_A", "pick 1 SPHINX_A", "pick 2 SPHINX_A", "pick 3 SPHINX_B");
        var (fa, fb) = (d.Rooms[2], d.Rooms[3]);
        Assert.Equal(new[] { fa, fa, fa, fb }, G.seats(4).Select(s => M.at(s).room()));

        // One fork holds min(players, 6) coins, the other twice that; each is split on entering.
        int coinsB = M.at(3).InChest, coinsA = 3 * Math.Min(4, 6) - coinsB;
        Assert.Equal(new[] { 4, 8 }, new[] { coinsA, coinsB }.OrderBy(c => c));
        // Fork A's three visitors each get a floored third, and the rest stays in the room: 8
        // coins gives 2 each with 2 left over, 4 coins gives 1 each with 1 left over.
        Assert.All(new[] { 0, 1, 2 }, s => Assert.Equal(coinsA / 3, M.at(s).InChest));
        Assert.Equal((coinsA % 3, 0), (fa.Coins, fb.Coins));

        // Everything seat 0 owns, plus the gems in rooms 0 to 3, which a lone leaver collects.
        int before = M.at(0).InChest + M.at(0).InHand + d.Rooms.Take(4).Sum(r => r.Gems);
        run("pick 0 LEAVE");
        G.all("STAY", 1, 2, 3);
        // Leaving also picks up the coins left in fork A.
        Assert.Equal(before + coinsA % 3, M.at(0).InChest);
        Assert.Equal(0, fa.Coins);
        noErrors();
    }

    [Fact]
    public void RumorTellsTheSpiderDistanceAndSetsTheAILeavePoint()
    {
        play("human");
        var d = dungeon(gems(), adventure(A.Rumor), gems(), gems(), warning(0), warning(0), gems());
        string shown = run("pick 0 STAY");
        // The rumor comes in one of two forms, and only the "between" form states a lower bound.
        var said = Regex.Match(shown, @"The Spider is (?:no more than (\d+) spaces?|between (-?\d+) and (\d+) spaces) away\.");
        Assert.True(said.Success, shown);
        int window = 8, depth = d.Rooms[1].Depth;
        int upper = int.Parse(said.Groups[1].Success ? said.Groups[1].Value : said.Groups[3].Value);
        // The told range reaches window on each side of the noisy distance, so the lower bound is
        // upper - 16.
        if (said.Groups[2].Success) Assert.Equal(upper - 2 * window, int.Parse(said.Groups[2].Value));
        int noisy = upper - window;   // the spider's noisy distance
        // The noisy distance, counted from the rumor room, must land within 8 rooms of the first
        // deadly card.
        Assert.InRange(noisy + depth, d.Rooms.FindIndex(r => r.QDanger) - window, d.Rooms.FindIndex(r => r.QDanger) + window);
        // Worked through: at depth 1, "between 2 and 18" gives upper 18, a noisy distance of 10,
        // and an AI leave point of 1 + 10 - 4 = 7.
        Assert.Equal(depth + noisy - window / 2, d.RumorLeave);
        Assert.Equal(1, M.TheStats.SpiderLairReports);
        noErrors();
    }

    [Fact]
    public void MushroomShiftsSharePowerByTheRoomsSign()
    {
        G.play(4, "human", "human");   // seed 4: the mushroom grows, so the others give way
        dungeon(gems(), adventure(A.Mushroom), warning(1), warning(0), warning(0), gems());
        M.at(0).SharePower = 2;
        Assert.Contains("Eating a mushroom alters your share of gems for this dungeon.", G.all("STAY", 0, 1));
        // The sign of the first payout decides whether eating raises or lowers share power by 1.
        // From 2, a rise is held at 2 and seat 1 drops from 0 to -1; a fall leaves the two seats
        // at 1 and 0.
        int sign = M.Dungeon.TransientPayouts[0];
        run("pick 0 EAT_MUSHROOM", "pick 1 STAY");
        // Above 2 the eater is held at 2 and everyone else gives way by the excess.
        Assert.Equal(sign > 0 ? (2, -1) : (1, 0), (M.at(0).SharePower, M.at(1).SharePower));
        Assert.Equal(1, M.TheStats.MushroomsEaten);
        noErrors();
    }

    [Fact]
    public void PoisonKillsTheSpiderOfTheNextDeadlyCardOnly()
    {
        play("human");
        // Room 1 is the poison, rooms 2 and 3 are the two warning(0) cards with 3 the deadly one,
        // then come gems and a third warning(0) at index 5.
        var d = dungeon(gems(), adventure(A.Poison), warning(0), warning(0), gems(), warning(0), gems());
        Assert.Contains("The spider you would normally encounter is now dead.", run("pick 0 STAY"));
        run("pick 0 STAY", "pick 0 STAY");
        Assert.Same(d.Rooms[3], M.at(0).room());
        Assert.True(d.Rooms[3].QDanger && d.Rooms[3].QPoisoned);
        // Seat 0 stands on the poisoned deadly card and is still inside: the spider is killed, no
        // lair is found, and the dungeon goes on.
        Assert.True(M.at(0).QInside);
        Assert.Equal((0, 1, 0), (M.DungeonId, M.TheStats.SpidersKilled, M.TheStats.SpiderLairsDiscovered));
        // Two more steps pass the gems at index 4 and reach the warning(0) at index 5, which is
        // not spared: the dungeon ends, the id moves to 1 and a lair is counted.
        run("pick 0 STAY", "pick 0 STAY");
        Assert.Equal((1, 1), (M.DungeonId, M.TheStats.SpiderLairsDiscovered));
        noErrors();
    }

    [Fact]
    public void DealWithTheDevilPaysACoinAndLocksInTwoMoves()
    {
        play("human");
        dungeon(gems(), adventure(A.DealWithDevil), gems(), gems(), gems(), warning(0), warning(0), gems());
        Assert.Contains("seat 0 wheel: LEAVE, AI_CONTROLLED, DEAL_C, DEAL_B, DEAL_A, STAY", run("pick 0 STAY"));
        // After DEAL_A, LEAVE disappears from the wheel and one coin reaches the chest.
        Assert.Contains("seat 0 wheel: STAY, AI_CONTROLLED", run("pick 0 DEAL_A"));
        Assert.Equal((1, 1), (M.at(0).InChest, M.TheStats.DealsMade));
        Assert.Contains("seat 0 wheel: STAY, AI_CONTROLLED", run("pick 0 STAY"));
        // The seat stays locked for one more move; the move after that offers LEAVE again.
        Assert.Contains("seat 0 wheel: LEAVE, AI_CONTROLLED, STAY", run("pick 0 STAY"));
        noErrors();
    }

    [Fact]
    public void LittlePersonTakenIsAQueenOrAChangelingByThePayout()
    {
        G.play(4, "human");   // seed 4: a payout of 0, a changeling
        dungeon(gems(), adventure(A.LittlePeople), warning(1), warning(0), warning(0), gems());
        run("pick 0 STAY");
        // A payout above 0 makes the little person a queen; 0 or less makes it a changeling.
        bool queen = M.Dungeon.TransientPayouts[0] > 0;
        run("pick 0 TAKE_LITTLE_PERSON");
        Assert.Equal(queen ? (1, 0) : (0, 1), (M.at(0).LittlePeopleQueens, M.at(0).LittlePeopleChanglings));
        Assert.Equal(1, M.TheStats.LittlePeopleHelped);
        noErrors();
    }
}

public class SpiderTests
{
    [Fact]
    public void SpiderTakesTheHandsOfThoseInsideAndRunsOut()
    {
        play("human", "human");
        // The deadly card is the second warning(0), at index 3.
        dungeon(gems(), gems(9), warning(0), warning(0), gems());
        G.all("STAY", 0, 1);
        // Seat 0 leaves from room 1 and banks its gems, while seat 1 goes on to room 2 with its
        // hand.
        run("pick 0 LEAVE", "pick 1 STAY");
        int hand = M.at(1).InHand, banked = M.at(0).InChest;
        Assert.True(hand > 0);
        // On the deadly card the spider takes all of seat 1's hand and scares it once. Seat 0,
        // already out, keeps its chest.
        Assert.Contains("(sound) Spider", run("pick 1 STAY"));
        Assert.Equal((hand, 1, 0), (M.at(1).GemsTaken, M.at(1).ScaredCount, M.at(1).InChest));
        Assert.Equal((0, banked), (M.at(0).ScaredCount, M.at(0).InChest));
        Assert.Equal((hand, 1), (M.TheStats.SpiderStolen, M.TheStats.SpiderLairsDiscovered));
        Assert.Equal("run", V.TheSpider.transform.Find("Spider Model").GetComponent<Animator>().LastTrigger);
        // The spider ends up at x = -6, out past the entrance, and is then hidden.
        Assert.Equal(new Vector3(-6, 0, 0), V.TheSpider.transform.position);   // past the entrance
        Assert.False(V.TheSpider.activeSelf);
        noErrors();
    }
}

public class DungeonEndTests
{
    /// <summary>
    /// Reads the view's private myShownRooms field by reflection. If that field is renamed,
    /// GetField returns null and this line throws.
    /// </summary>
    static int shownRooms() =>
        ((System.Collections.IDictionary)typeof(ViewDungeon).GetField("myShownRooms", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(V.Dungeon)).Count;

    [Fact]
    public void AllOutCountsDepthsShowsTheRestAndBuildsTheNextDungeon()
    {
        play("human");
        // The deadly card is the second warning(0), at index 4.
        var d = dungeon(gems(), gems(), warning(0), gems(), warning(0), gems());
        run("pick 0 STAY");
        // Rooms 0 and 1, where the seat now stands, are shown.
        Assert.Equal(2, shownRooms());
        // LEAVE is set directly on Logic and the engine is stepped, so the state right after
        // leaving can be checked here; the wait further down builds the next dungeon.
        Logic.I.setOption(0, Model.Options.LEAVE);
        Engine.Run(10);
        // A perfect run: the rooms up to the deadly card are shown, those after it stay hidden.
        Assert.Equal(d.Rooms.FindIndex(r => r.QDanger) + 1, shownRooms());
        // The only seat reached depth 1, so that depth is both the shallowest and the deepest
        // figure.
        Assert.Equal((1, 1, 1), (M.TheStats.MinDepth, M.TheStats.MaxDepth, M.at(0).DeepestExplored));
        run("wait 10");
        Assert.Equal(1, M.DungeonId);
        Assert.NotSame(d, M.Dungeon);
        Assert.True(M.at(0).QInside);
        noErrors();
    }

    [Fact]
    public void FiveDungeonsThenTheGameEnds()
    {
        play("human");
        // With a single seat, leaving ends each dungeon at once, and the ids go 1 to 4.
        for (int id = 1; id <= 4; id++)
        {
            Assert.DoesNotContain("place", run("pick 0 LEAVE"));
            Assert.Equal(id, M.DungeonId);
        }
        // The fifth leave ends the game instead: placings are shown and the id stays at 4.
        Assert.Contains("seat 0: 1st place", run("pick 0 LEAVE"));
        Assert.Equal(4, M.DungeonId);
        noErrors();
    }
}

public class EndGameTests
{
    /// <summary>
    /// Sets one seat's chest, gems lost, deepest depth, scare count and perfectly timed exits.
    /// </summary>
    static void figures(int seat, int chest, int lost, int deepest, int scared, int psychic)
    {
        var p = M.at(seat);
        (p.InChest, p.GemsTaken, p.DeepestExplored, p.ScaredCount, p.PerfectlyTimedExits) = (chest, lost, deepest, scared, psychic);
    }

    [Fact]
    public void PlacesShareTiesAchievementsFollowTheirRulesAndStatsAreSaved()
    {
        play("human", "ai", "human", "ai");
        figures(0, 10, 0, 7, 0, 1);
        figures(1, 10, 0, 3, 0, 0);
        figures(2, 5, 4, 7, 0, 1);
        figures(3, 0, 0, 3, 2, 0);
        M.TheStats.SunPeople = 42;
        Logic.I.addEvent(new EndGame());
        string shown = run("wait 1");
        // Seats 0 and 1 tie on 10 and both place 1st, so seat 2 with 5 is 3rd, not 2nd. Deepest
        // Explored goes to both seats at depth 7, and Psychic to both with a perfect exit. The
        // trailing newline means the award list ends there.
        Assert.Contains("seat 0: 1st place; Highest Score, Deepest Explored, Psychic\n", shown);
        // Skynet goes to seat 1, the AI placed first, and not to seat 3, the other AI. Timid goes
        // to both seats at depth 3.
        Assert.Contains("seat 1: 1st place; Highest Score, Timid, Skynet\n", shown);
        Assert.Contains("seat 2: 3rd place; Most Gems Lost, Deepest Explored, Psychic\n", shown);
        // Bold goes to seat 3, the only seat that was scared.
        Assert.Contains("seat 3: 4th place; Timid, Bold\n", shown);
        // Stats are saved and read back through PlayerPrefs. SunPeople = 42 keeps them apart from
        // a fresh default set, so a load that found nothing saved would not match.
        Assert.Equal(M.TheStats.toText(null), Statistics.load().toText(null));

        // Figures of 0: everyone ties for first and is the shallowest; no "most" award nor Skynet.
        foreach (int s in G.seats(4)) figures(s, 0, 0, 0, 0, 0);
        Logic.I.addEvent(new EndGame());
        Assert.Contains("seat 1: 1st place; Timid\n", run("wait 1"));
        noErrors();
    }
}

public class RuleTests
{
    [Fact]
    public void AILeavesAtTheRumorPointOrWhenStayingLoses()
    {
        play("human", "human");
        dungeon(gems(), gems(), warning(0), warning(0), gems());
        var (p, d) = (M.at(0), M.Dungeon);
        (d.LairOdds, d.GemShare, p.InHand) = (0.25f, 8, 3);
        // Expected value is (1 - LairOdds) · GemShare / seats inside - LairOdds · hand. Here that
        // is 0.75 · 8 / 2 - 0.25 · 3 = 2.25, checked to 4 decimal places.
        Assert.Equal(0.75f * 8 / 2 - 0.25f * 3, p.expectedValue(), 4);   // shared by the two inside
        M.at(1).QInside = false;
        // With only one seat inside, the share doubles: 6 - 0.75 = 5.25.
        Assert.Equal(0.75f * 8 / 1 - 0.25f * 3, p.expectedValue(), 4);

        var offered = new List<Model.Options> { Model.Options.LEAVE, Model.Options.STAY, Model.Options.BANKER_A };
        p.SelectableOptions = offered;
        // While the value is positive, 30 calls to think must produce both STAY and BANKER_A, and
        // never LEAVE.
        var picks = Enumerable.Range(0, 30).Select(_ => { p.think(); return p.SelectedOption.Value; }).ToList();
        Assert.Equal(new[] { Model.Options.STAY, Model.Options.BANKER_A }, picks.Distinct().OrderBy(o => o));

        // At the rumor leave point the AI leaves, whatever the value is.
        d.RumorLeave = p.room().Depth;
        p.think();
        Assert.Equal(Model.Options.LEAVE, p.SelectedOption);

        d.RumorLeave = int.MaxValue;
        p.InHand = 100;
        // With 100 in hand the value is 6 - 25 = -19.
        Assert.True(p.expectedValue() < 0);
        p.think();
        Assert.Equal(Model.Options.LEAVE, p.SelectedOption);

        p.SelectableOptions = new List<Model.Options> { Model.Options.STAY };   // locked in
        p.think();
        // STAY is taken even though the value is negative, because it is the only option offered.
        Assert.Equal(Model.Options.STAY, p.SelectedOption);
    }
}
