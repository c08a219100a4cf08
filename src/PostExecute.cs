/*
 * Resolves the choices players locked in at the table for one dungeon step, then shows the
 * results. Do reads SelectedOptions by table position. It applies immediate coin and gem changes
 * and advances each player's Visited path. It also collects the players who picked group options
 * (sun/moon buttons, cards, mushrooms, little people) into the field lists, then settles them
 * after the loop. Finally it queues transfer animations, delays, a walk-out for leavers, and
 * either dungeon cleanup or room reveal. Act updates the view from the same fields: it closes
 * dialogs, rotates tokens, resizes them, redraws the rooms players left and plays sounds. Act
 * therefore relies on Do having filled those fields first.
 */
using BUtility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class PostExecute : ControlEvent
{
    /// <summary>
    /// One selection per table position, sized to the maximum player count; Do reads it only for
    /// players still inside, so it must be filled before Do runs.
    /// </summary>
    public Model.Options[] SelectedOptions = new Model.Options[Model.MAX_PLAYERS];
    /// <summary>
    /// Set by Do when a leaving player's last room was timed perfectly; Act reads it to play the
    /// psychic sound.
    /// </summary>
    bool myAnyPerfectlyTimedExits;

    /// <summary>
    /// Positions of rooms players stepped out of this turn, kept without duplicates so Act redraws
    /// each once.
    /// </summary>
    List<Grid> myRerenderRooms = new List<Grid>();
    /// <summary>
    /// Table positions grouped by option during Do's player loop and settled afterwards, since
    /// payouts depend on the whole group.
    /// </summary>
    List<int> myButtonAPressers = new List<int>();
    List<int> myButtonBPressers = new List<int>();
    /// <summary>
    /// One list per card, indexed 0 to 2 for CARD_1 to CARD_3.
    /// </summary>
    List<int>[] myCardPressers = new List<int>[3] { new List<int>(), new List<int>(), new List<int>() };
    List<int> myMushroomEaters = new List<int>();
    List<int> myLittlePeopleTakers = new List<int>();

    public override void Do(Control c)
    {
        Model m = Logic.I.State;

        // Only the first current room decides whether the Sphinx payout is rolled.
        var firstRoom = m.Dungeon.CurrRooms[0];
        if (firstRoom.Type == ModelRoom.RoomType.ADVENTURE && firstRoom.Adventure == Model.Adventures.Sphinx)
        {
            // One of the first two next rooms is picked at random as the answer; the other is the
            // loss room. With 4 players the answer room gets 4 coins and the loss room 8; with 9
            // players they get 6 and 12.
            int selected = MathUtil.RandomRange(2);
            var answerRoom = firstRoom.NextRooms[selected];
            var lossRoom = firstRoom.NextRooms[1 - selected];
            answerRoom.Coins = Mathf.Min(Logic.I.NumPlayers, 6);
            lossRoom.Coins = 2 * answerRoom.Coins;
        }

        List<Player> leaving = new List<Player>();

        // Banker, stay and deal payouts for every player are batched into this single transfer so
        // they animate together.
        DungeonPlayerTransfer giveCoinsGems = new DungeonPlayerTransfer() { Duration = 1.5f };

        foreach (Player player in m.Players)
        {
            if (!player.QInside)
                continue;
            // Copied onto the player so later checks in this loop and in Act see this turn's
            // choice.
            player.SelectedOption = SelectedOptions[player.TablePos];

            // != null && == someOption crashes the compiler, for some reason, so the extra check
            if (player.SelectedOption == Model.Options.BANKER_A && player.SelectedOption != null)
            {
                // Banker tiers scale together: A, B and C remit 4, 8 or 12 and give 3, 6 or 9
                // coins, adding 1, 2 or 3 to both bank profit and GemsTaken.
                giveCoinsGems.quickRemit(4, player.room().Pos, player.TablePos);
                giveCoinsGems.quickCoins(3, player.room().Pos, player.TablePos);
                m.TheStats.BankersProfit += 1;
                player.GemsTaken += 1;
            }
            else if (player.SelectedOption == Model.Options.BANKER_B && player.SelectedOption != null)
            {
                giveCoinsGems.quickRemit(8, player.room().Pos, player.TablePos);
                giveCoinsGems.quickCoins(6, player.room().Pos, player.TablePos);
                m.TheStats.BankersProfit += 2;
                player.GemsTaken += 2;
            }
            else if (player.SelectedOption == Model.Options.BANKER_C && player.SelectedOption != null)
            {
                giveCoinsGems.quickRemit(12, player.room().Pos, player.TablePos);
                giveCoinsGems.quickCoins(9, player.room().Pos, player.TablePos);
                m.TheStats.BankersProfit += 3;
                player.GemsTaken += 3;
            }
            else if (player.SelectedOption == Model.Options.STAY_FOR_2 && player.SelectedOption != null)
            {
                // Staying for N remits N and adds N to GemsTaken, with no coins back.
                giveCoinsGems.quickRemit(2, player.room().Pos, player.TablePos);
                player.GemsTaken += 2;
            }
            else if (player.SelectedOption == Model.Options.STAY_FOR_3 && player.SelectedOption != null)
            {
                giveCoinsGems.quickRemit(3, player.room().Pos, player.TablePos);
                player.GemsTaken += 3;
            }
            else if (player.SelectedOption == Model.Options.STAY_FOR_4 && player.SelectedOption != null)
            {
                giveCoinsGems.quickRemit(4, player.room().Pos, player.TablePos);
                player.GemsTaken += 4;
            }
            else if (player.SelectedOption == Model.Options.BUTTON_A && player.SelectedOption != null)
                myButtonAPressers.Add(player.TablePos);
            else if (player.SelectedOption == Model.Options.BUTTON_B && player.SelectedOption != null)
                myButtonBPressers.Add(player.TablePos);
            else if (player.SelectedOption == Model.Options.CARD_1 && player.SelectedOption != null)
                myCardPressers[0].Add(player.TablePos);
            else if (player.SelectedOption == Model.Options.CARD_2 && player.SelectedOption != null)
                myCardPressers[1].Add(player.TablePos);
            else if (player.SelectedOption == Model.Options.CARD_3 && player.SelectedOption != null)
                myCardPressers[2].Add(player.TablePos);
            else if (player.SelectedOption == Model.Options.EAT_MUSHROOM && player.SelectedOption != null)
                myMushroomEaters.Add(player.TablePos);
            else if (player.SelectedOption == Model.Options.DEAL_A && player.SelectedOption != null)
            {
                // Deals pay 1, 2 or 3 coins and add 2, 3 or 4 locked-in moves; each deal counts
                // once in DealsMade whatever its size.
                giveCoinsGems.quickCoins(1, player.room().Pos, player.TablePos);
                player.LockedInMoves += 2;
                m.TheStats.DealsMade += 1;
            }
            else if (player.SelectedOption == Model.Options.DEAL_B && player.SelectedOption != null)
            {
                giveCoinsGems.quickCoins(2, player.room().Pos, player.TablePos);
                player.LockedInMoves += 3;
                m.TheStats.DealsMade += 1;
            }
            else if (player.SelectedOption == Model.Options.DEAL_C && player.SelectedOption != null)
            {
                giveCoinsGems.quickCoins(3, player.room().Pos, player.TablePos);
                player.LockedInMoves += 4;
                m.TheStats.DealsMade += 1;
            }
            else if (player.SelectedOption == Model.Options.TAKE_LITTLE_PERSON && player.SelectedOption != null)
                myLittlePeopleTakers.Add(player.TablePos);
            else if (player.SelectedOption == Model.Options.LEAVE && player.SelectedOption != null)
            {
                // Leavers are marked outside and, because of the else-if below, get no new Visited
                // entry, so Visited.Last() stays the room they left from.
                leaving.Add(player);
                player.QInside = false;
            }

            // Sphinx answers pick NextRooms[0] for A and [1] for B; any other non-leave choice
            // follows NextRooms[0]. The old room is recorded before the append so it is redrawn.
            if (ListUtil.In(player.SelectedOption, new Model.Options?[]{
                        Model.Options.SPHINX_A, Model.Options.SPHINX_B
                }))
            {
                var oldRoom = player.Visited.Last();
                if (!myRerenderRooms.Any(g => g == oldRoom.Pos))
                    myRerenderRooms.Add(oldRoom.Pos);
                player.Visited.Add(player.room().NextRooms[player.SelectedOption == Model.Options.SPHINX_A ? 0 : 1]);
            }
            else if (player.SelectedOption != Model.Options.LEAVE)
            {
                var oldRoom = player.Visited.Last();
                if (!myRerenderRooms.Any(g => g == oldRoom.Pos))
                    myRerenderRooms.Add(oldRoom.Pos);
                player.Visited.Add(player.room().NextRooms[0]);
            }
        }

        // Queued on the control only when it holds work, followed by a pause of its duration plus
        // 1.6 seconds.
        if (giveCoinsGems.qWork())
        {
            c.addEvent(giveCoinsGems);
            c.addEvent(new EDelay(giveCoinsGems.Duration + 1.6f));
        }

        // SunMoon
        float oneSM = 0.3f;
        // TransientPayouts[0] drives the sun button and [1] the moon button. A positive payout
        // gives that many gems to every presser, and otherwise the negated amount is remitted. A
        // payout of -3 remits 3.
        if (myButtonAPressers.Count > 0)
        {
            var sunSM = new DungeonPlayerTransfer() { Duration = oneSM, OffsetX = 1.5f, OffsetY = 1.5f };
            if (m.Dungeon.TransientPayouts[0] > 0)
                sunSM.quickGems(m.Dungeon.TransientPayouts[0], m.Dungeon.CurrRooms[0].Pos, myButtonAPressers.ToArray());
            else
                sunSM.quickRemit(-m.Dungeon.TransientPayouts[0], m.Dungeon.CurrRooms[0].Pos, myButtonAPressers.ToArray());
            c.addEvent(sunSM);

            // The pause scales with the payout size at 0.3 seconds per unit, plus 0.3 more if moon
            // pressers follow. Payouts 2 and -1 give a sun pause of 0.9 and a moon pause of 0.3.
            Logic.I.addEvent(new EDelay(Mathf.Abs(m.Dungeon.TransientPayouts[0]) * oneSM
                + (myButtonBPressers.Count > 0 ? oneSM : 0)));

            m.TheStats.SunPeople += myButtonAPressers.Count;
        }

        if (myButtonBPressers.Count > 0)
        {
            var moonSM = new DungeonPlayerTransfer() { Duration = oneSM, OffsetX = -1.5f };
            moonSM.OffsetY = -1.5f;
            if (m.Dungeon.TransientPayouts[1] > 0)
                moonSM.quickGems(m.Dungeon.TransientPayouts[1], m.Dungeon.CurrRooms[0].Pos, myButtonBPressers.ToArray());
            else
                moonSM.quickRemit(-m.Dungeon.TransientPayouts[1], m.Dungeon.CurrRooms[0].Pos, myButtonBPressers.ToArray());
            c.addEvent(moonSM);

            Logic.I.addEvent(new EDelay(Mathf.Abs(m.Dungeon.TransientPayouts[1]) * oneSM));

            m.TheStats.MoonPeople += myButtonBPressers.Count;
        }

        // Mushrooms
        if (myMushroomEaters.Count > 0)
        {
            foreach (int tablepos in myMushroomEaters)
            {
                // Each eater's share power moves by the first transient payout.
                m.at(tablepos).SharePower += m.Dungeon.TransientPayouts[0];
            }
            // adjust the others
            int adjust = Mathf.Max(myMushroomEaters.Max(me => m.at(me).SharePower) - 2, 0);
            foreach (Player p in m.Players)
                p.SharePower = Mathf.Clamp(p.SharePower - adjust, -2, 2);

            m.TheStats.MushroomsEaten += myMushroomEaters.Count;
        }

        // Little People
        if (myLittlePeopleTakers.Count > 0)
        {
            // A positive first payout gives each taker a queen; zero or negative gives a
            // changeling.
            if (m.Dungeon.TransientPayouts[0] > 0)
            {
                foreach (int tablepos in myLittlePeopleTakers)
                {
                    m.at(tablepos).LittlePeopleQueens += 1;
                }
            }
            else
            {
                foreach (int tablepos in myLittlePeopleTakers)
                {
                    m.at(tablepos).LittlePeopleChanglings += 1;
                }
            }

            m.TheStats.LittlePeopleHelped += myLittlePeopleTakers.Count;
        }

        if (myCardPressers.Any(cp => cp.Count > 0))
        {
            // A fresh transfer replaces the earlier one, which was already queued.
            giveCoinsGems = new DungeonPlayerTransfer() { Duration = 1.0f };
            ViewThreeCardDialog vtcd = Logic.I.GameView.ThreeCardMonteDialog.GetComponent<ViewThreeCardDialog>();
            for (int card = 0; card < 3; ++card)
            {
                if (myCardPressers[card].Count == 0)
                    continue;
                // A card worth 0 moves nothing. A negative value remits its size from each presser
                // and counts it toward CarnieTake per presser, so -2 with 3 pressers adds 6.
                int win = vtcd.value(card);
                int loss = Mathf.Abs(win); // bc no push
                if (win > 0)
                    giveCoinsGems.quickGems(win, m.Dungeon.CurrRooms[0].Pos, myCardPressers[card].ToArray());
                else if (win < 0)
                {
                    giveCoinsGems.quickRemit(loss, m.Dungeon.CurrRooms[0].Pos, myCardPressers[card].ToArray());
                    m.TheStats.CarnieTake += loss * myCardPressers[card].Count;
                    myCardPressers[card].ForEach(cp =>
                    {
                        m.at(cp).GemsTaken += loss;
                    });
                }
            }
            // Queued whenever any card was pressed, even if every pressed card was worth 0.
            Logic.I.addEvent(giveCoinsGems);
            Logic.I.addEvent(new EDelay(1.0f));
        }

        if (myButtonAPressers.Count > 0 || myButtonBPressers.Count > 0 ||
            myCardPressers.Any(cp => cp.Count > 0) || myMushroomEaters.Count > 0 ||
            myLittlePeopleTakers.Count > 0)
        {
            // An extra 1.6 second pause follows any group option before the walk-out or reveal.
            Logic.I.addEvent(new EDelay(1.6f));
        }

        if (leaving.Count > 0)
        {
            // Visited.Last() is the room left from, since leavers got no new entry above.
            foreach (Player p in leaving)
                if (p.Visited.Last().QTimedPerfectly)
                {
                    p.PerfectlyTimedExits++;
                    myAnyPerfectlyTimedExits = true;
                }

            Logic.I.addEvent(new WalkPlayersOut()
            {
                LeavingPlayers = leaving.ConvertAll(p => p.TablePos),
            });
        }

        // Counts only the turns where exactly one player walked out.
        if (leaving.Count == 1)
            m.TheStats.PeopleWhoLeftAlone += 1;

        // Once no one is inside the dungeon is cleaned up; otherwise the next rooms are revealed.
        if (m.Players.All(p => !p.QInside))
            Logic.I.addEvent(new CleanupDungeon());
        else
            Logic.I.addEvent(new RevealRooms());
    }

    /// <summary>
    /// Undo does nothing and takes no time. Otherwise the view is updated from what Do recorded,
    /// and 1.5 seconds is returned.
    /// </summary>
    public override float Act(bool qUndo = false)
    {
        if (qUndo)
            return 0;

        Logic logic = Logic.I;
        Model m = logic.State;
        View v = logic.GameView;

        // All adventure dialogs are closed before tokens update.
        v.adventureDialogText(null);
        v.monkeyAdventureDialog(false);
        v.threeCardMonteDialog(false);
        v.openingTutorialDialog(false);

        // Every player is visited, not only those inside, so each token gets its options cleared
        // and its icon replaced.
        foreach (Player p in Logic.I.State.Players)
        {
            v.showOptions(p.TablePos, null);

            // replace icon
            v.changeIcon(p.TablePos, SelectedOptions[p.TablePos]);

            // DO CHEST WORK
            if (ListUtil.In(p.SelectedOption, new Model.Options?[]{
                        Model.Options.BANKER_A, Model.Options.BANKER_B, Model.Options.BANKER_C
                }))
            {
                // The chest display changes only for banker choices.
                v.at(p.TablePos).setInChest(p.InChest);
            }

            if (ListUtil.In(p.SelectedOption, new Model.Options?[]{
                        Model.Options.LEAVE
                }))
            {
                if (p.Visited.Count < 2) // was ALREADY out (don't let Leaving happen)
                    v.myPlayerTokens[p.TablePos].transform.DORotate(Vector3.forward * 180, 1f);
                else
                {
                    var curr = p.Visited[p.Visited.Count - 1].Pos; // the room they're actually in!
                    var prev = p.Visited[p.Visited.Count - 2].Pos;
                    // Leaving tokens face back toward the previous room (prev minus curr), while
                    // moving tokens below face forward (curr minus prev). A step of +1 in X gives 0
                    // degrees and +1 in Y gives 90.
                    float angle = Mathf.Rad2Deg * Mathf.Atan2(prev.Y - curr.Y, prev.X - curr.X);

                    v.myPlayerTokens[p.TablePos].transform.DORotate(Vector3.forward * angle, 1f);
                }
            }
            else if (p.SelectedOption != null)
            {
                var curr = p.Visited[p.Visited.Count - 1].Pos; // the room they're actually in!
                var prev = p.Visited[p.Visited.Count - 2].Pos;
                // Moving tokens point from the previous room to the current one; prev (2,3) to
                // curr (3,4) gives atan2(1,1), which is 45 degrees. This needs two Visited
                // entries, which Do's append provides for non-leave players.
                float angle = Mathf.Rad2Deg * Mathf.Atan2(curr.Y - prev.Y, curr.X - prev.X);

                v.myPlayerTokens[p.TablePos].transform.DORotate(Vector3.forward * angle, 1f);
            }
        }

        if (myMushroomEaters.Count > 0)
        {
            // Only a first payout of exactly -1 plays the down sound; every other value plays the
            // up sound.
            if (m.Dungeon.TransientPayouts[0] == -1)
                AudioManager.playMushroomDown();
            else
                AudioManager.playMushroomUp();
        }

        foreach (Player p in m.Players)
        {
            // All tokens are resized from share power and little-people counts, since the mushroom
            // adjustment can change players who did not eat.
            v.myPlayerTokens[p.TablePos].resize(p.SharePower, p.LittlePeopleQueens, p.LittlePeopleChanglings);
        }

        // Rooms players left are redrawn so their departure shows.
        foreach (Grid g in myRerenderRooms)
            v.updateRoom(g);

        if (myAnyPerfectlyTimedExits)
            AudioManager.playGoGoGoPsychic();

        // Fixed duration for the rotations started above, which run for 1 second.
        return 1.5f;
    }

}
