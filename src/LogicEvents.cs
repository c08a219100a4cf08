/*
 * Events for the menu, the choice round and each dungeon: seating players, offering options,
 * generating a dungeon, and recording depth statistics before queuing the next dungeon or the end.
 * Each reaches the model and views through Logic.I. Do changes only the model so Control can
 * replay it, while Act drives views and sound and returns the queue's wait. BuildDungeon draws
 * from UnityEngine.Random inside Do, which Control seeds from the stored Seed, so a replay builds
 * the same dungeon.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System.Linq;
using BUtility;
using UniExtensions;
using UniExtensions.Async;
using UnityEngine.UI;

public class AddPlayer : ControlEvent {
    public int TablePos;
    public bool QAdd;
    public bool QAI;

    public AddPlayer() {
    }

    public override void Do(Control c) {
        var l = Logic.I;
        Model m = l.State;
        m.myPotentialPlayers[TablePos].QPlaying = QAdd;
        m.myPotentialPlayers[TablePos].QAI = QAI;
        m.myPotentialPlayers[TablePos].QBusy = false;
    }

    public override float Act(bool qUndo = false) {
        if (qUndo) { return 0; }

        var l = Logic.I;
        Model m = l.State;
        ViewMainMenu v = l.MainMenuView;

        // The play button is enabled only when no seat is busy and at least one seat is playing.
        v.PlayButton.setActive(m.myPotentialPlayers.All(pp => {
            return !pp.QBusy;
        }) && m.myPotentialPlayers.Any(pp => {
            return pp.QPlaying;
        }));

        return 0;
    }
}

public class AskAndWait : ControlEvent {
    public List<Model.Options> Options;
    float myAIDelay;

    public AskAndWait() {
    }

    public override void Do(Control c) {
        var l = Logic.I;
        Model m = l.State;
        foreach (var p in m.Players) {
            p.SelectedOption = null;
        }

        // With no human inside the countdown starts at once, and Act waits 2 s so the AI choices
        // can be seen. A replay has the choices already.
        bool qInstant = m.Players.All(tp => !tp.QInside || tp.QAI);
        myAIDelay = qInstant ? 2 : 0;

        if (qInstant && !c.QReprocessingEvents) {
            Logic.I.forceDelayStart();
        }
    }

    public override float Act(bool qUndo = false) {
        if (qUndo) { return 0; }

        var l = Logic.I;
        Model m = l.State;
        View v = l.GameView;
        foreach (var p in m.Players) {
            if (!p.QInside) { continue; }

            p.SelectableOptions = new List<Model.Options>(Options);

            // Each showing uses up one locked-in move, and while any remain LEAVE is not offered.
            if (p.LockedInMoves > 0) {
                p.LockedInMoves--;
                p.SelectableOptions.Remove(Model.Options.LEAVE);
            }

            // Banker options need 4, 8 and 12 in hand for A, B and C; e.g. InHand 9 keeps A and B
            // and drops C.
            if (p.SelectableOptions.Contains(Model.Options.BANKER_A) && p.InHand < 4) {
                p.SelectableOptions.Remove(Model.Options.BANKER_A);
            }

            if (p.SelectableOptions.Contains(Model.Options.BANKER_B) && p.InHand < 8) {
                p.SelectableOptions.Remove(Model.Options.BANKER_B);
            }

            if (p.SelectableOptions.Contains(Model.Options.BANKER_C) && p.InHand < 12) {
                p.SelectableOptions.Remove(Model.Options.BANKER_C);
            }

            // Angles are in degrees from the current room to the rooms after it; the sphinx
            // options add NextRooms[1], the second fork layoutRooms links after a Sphinx room.
            Grid playerPos = p.room().Pos;
            Grid leftPos = p.room().NextRooms[0].Pos;
            float leftAngle = Mathf.Rad2Deg * Mathf.Atan2(leftPos.Y - playerPos.Y, leftPos.X - playerPos.X);
            if (p.SelectableOptions.Any(so => so == Model.Options.SPHINX_A || so == Model.Options.SPHINX_B)) {
                playerPos = p.room().Pos;
                Grid rightPos = p.room().NextRooms[1].Pos;
                float rightAngle = Mathf.Rad2Deg * Mathf.Atan2(rightPos.Y - playerPos.Y, rightPos.X - playerPos.X);
                v.showOptions(p.TablePos, p.SelectableOptions, new float[] { leftAngle, rightAngle });
            } else {
                v.showOptions(p.TablePos, p.SelectableOptions, new float[] { leftAngle });
            }

            v.changeIcon(p.TablePos, p.QAI ? Model.Options.AI_CONTROLLED : Model.Options.BLANK);
        }

        return myAIDelay;
    }
}

public class BuildDungeon : ControlEvent {
    public BuildDungeon() {
    }

    public override void Do(Control c) {
        var l = Logic.I;
        Model m = l.State;
        // The undiscovered loot count grows by one per dungeon and sets how many loot rooms
        // addRooms adds.
        m.DungeonId++;
        m.UndiscoveredLoot++;

        ModelDungeon d = new ModelDungeon {
            UndiscoveredLoot = m.UndiscoveredLoot,
            Bravery = m.Players.Count,
            LivingMultiverses = 1
        };

        m.Dungeon = d;

        // Shuffling comes before labelRooms so Depth is each room's final index; layoutRooms then
        // inserts extra rooms that copy Depth and Part.
        addRooms(m, d);

        shuffleRooms(m, d);

        labelRooms(m, d);

        layoutRooms(m, d);

        initializePlayers(m);
    }

    public void initializePlayers(Model m) {
        foreach (var p in m.Players) {
            p.QBusy = false;
            p.SelectedOption = null;
            p.Visited.Clear();
            p.Visited.Add(m.Dungeon.Rooms[0]);
            p.QInside = true;
            p.SharePower = 0;
            p.LittlePeopleQueens = 0;
            p.LittlePeopleChanglings = 0;
            p.LockedInMoves = 0;
            p.InHand = 0;
        }
    }

    public void addRooms(Model m, ModelDungeon d) {
        for (int i = 0; i < 15; i++) {
            d.Rooms.Add(new ModelRoom() {
                Type = ModelRoom.RoomType.GEM,
                CardId = i
            });
        }

        for (int i = 0; i < m.UndiscoveredLoot; i++) {
            d.Rooms.Add(new ModelRoom() { Type = ModelRoom.RoomType.LOOT });
        }

        // Hazard kinds alternate between 4 and 5 with DungeonId parity, and the first numDeadly
        // kinds get 2 cards instead of 3; e.g. DungeonId 1 gives 5 kinds with 1 deadly, so 2 + 4×3
        // = 14 warning rooms. At most 5 kinds keeps Id inside labelRooms' piecesFound.
        int numHazards = 4 + m.DungeonId % 2;
        int numDeadly = Mathf.Clamp(m.DungeonId, 0, 4);
        for (int i = 0; i < numHazards; i++) {
            var count = i < numDeadly ? 2 : 3;
            for (; count > 0; --count) {
                d.Rooms.Add(new ModelRoom() {
                    Type = ModelRoom.RoomType.WARNING,
                    Id = i
                });
            }
        }

        var a = m.TheAdventures[m.DungeonId];
        var numAdventure = 3;
        // Mushroom and LittlePeople get 6 adventure rooms, other adventures 3.
        if (a == Model.Adventures.Mushroom) { numAdventure = 6; }
        if (a == Model.Adventures.LittlePeople) { numAdventure = 6; }
        for (int i = 0; i < numAdventure; i++) {
            d.Rooms.Add(new ModelRoom() {
                Type = ModelRoom.RoomType.ADVENTURE,
                Adventure = m.TheAdventures[m.DungeonId]
                });
        }
    }

    public void shuffleRooms(Model m, ModelDungeon d) {
        d.Rooms.Shuffle();

        // The last gem is moved to the front, so players always start in a gem room.
        if (d.Rooms[0].Type != ModelRoom.RoomType.GEM) {
            var r = d.Rooms.FindLast(mr => mr.Type == ModelRoom.RoomType.GEM);
            d.Rooms.Remove(r);
            d.Rooms.Insert(0, r);
        }

        // Each pass moves every adventure room other than Banker and Poison at most one step
        // forward, three in all; starting at index 2 keeps index 0 in place. E.g. such a room at
        // index 5 with no adventures ahead ends at 2.
        for (int p = 0; p < 3; p++) {
            for (int i = 2; i < d.Rooms.Count; i++) {
                var r = d.Rooms[i];
                if (r.Type == ModelRoom.RoomType.ADVENTURE && !(r.Adventure == Model.Adventures.Banker ||
                                                                r.Adventure == Model.Adventures.Poison)) {
                    d.Rooms[i] = d.Rooms[i - 1];
                    d.Rooms[i - 1] = r;
                }
            }
        }
    }

    public void labelRooms(Model m, ModelDungeon d) {
        int[] piecesFound = new int[5];
        int priorVictims = 0;
        int adventurePart = 1;
        int numberPoisoned = 0;

        for (int i = 0; i < d.Rooms.Count; ++i) {
            var r = d.Rooms[i];
            r.Depth = i;
            if (r.Type == ModelRoom.RoomType.WARNING) {
                var numFound = piecesFound[r.Id];
                if (numFound == 0) {
                    // A first card gets as its level the number of kinds seen before it: Ids 3, 1,
                    // 3 give levels 0 and 1, then the second 3 is a danger.
                    r.WarningLevel = priorVictims;
                    priorVictims++;
                    piecesFound[r.Id]++;

                } else if (numFound == 1) {
                    // Any later card of a seen kind is a danger, as piecesFound rises only on the
                    // first. An earlier Poison room absorbs it as poisoned; otherwise the room
                    // before is marked QTimedPerfectly and labelling stops, leaving later rooms
                    // without Depth or Part.
                    r.WarningLevel = 99;
                    r.QDanger = true;

                    if (numberPoisoned > 0) {
                        numberPoisoned--;
                        r.QPoisoned = true;
                    } else {
                        d.Rooms[i - 1].QTimedPerfectly = true;
                        break;
                    }
                }

            } else if (r.Type == ModelRoom.RoomType.ADVENTURE) {
                // Parts count adventure rooms in order; the generator is told which adventure is
                // in use when part 1 appears, once: not again on a replay.
                if (adventurePart == 1 && !Logic.I.QReprocessingEvents) {
                    AdventureGenerator.useAdventure(r.Adventure);
                }
                r.Part = adventurePart;
                adventurePart++;

                if (r.Adventure == Model.Adventures.Poison) {
                    numberPoisoned++;
                }
            }
        }
    }

    public void layoutRooms(Model m, ModelDungeon d) {
        // nextPos is the cell for the next room; lastRooms holds the rooms the next room links
        // back to.
        Grid nextPos = new Grid { X = 0, Y = 0 };

        var i = 0;
        var lastRooms = new List<ModelRoom>();

        for (; i < d.Rooms.Count; ++i) {
            var r = d.Rooms[i];

            r.Pos.X = nextPos.X;
            r.Pos.Y = nextPos.Y;

            // Links are two-way: the new room lists its predecessors and each lists it.
            r.PrevRooms.AddRange(lastRooms);
            foreach (var lr in lastRooms) { lr.NextRooms.Add(r); }
            lastRooms.Clear();

            // A TwoGemsStayWithPrice room gets an extra LakeCrossingNoChoice room one column on,
            // with its Part and Depth, as its only successor and the next room's only predecessor;
            // ++i skips the inserted room.
            if (r.Type == ModelRoom.RoomType.ADVENTURE && r.Adventure == Model.Adventures.TwoGemsStayWithPrice) {
                nextPos.X++;
                var extraRoom = new ModelRoom() {
                    Type = ModelRoom.RoomType.ADVENTURE,
                    Adventure = Model.Adventures.LakeCrossingNoChoice,
                    Part = r.Part,
                    Depth = r.Depth
                };
                extraRoom.Pos.X = nextPos.X;
                extraRoom.Pos.Y = nextPos.Y;
                extraRoom.PrevRooms.Add(r);
                ++i;
                d.Rooms.Insert(i, extraRoom);

                r.NextRooms.Clear();
                r.NextRooms.Add(extraRoom);
                lastRooms.Add(extraRoom);
                if (nextPos.Y > 0) {
                    nextPos.Y--;
                } else {
                    nextPos.Y++;
                }

            } else if (r.Type == ModelRoom.RoomType.ADVENTURE && r.Adventure == Model.Adventures.Sphinx) {
                var splitX = nextPos.X + 1;
                // SphinxA sits in the same column one row below, or one above if d.qRoom holds
                // below; SphinxB is one column on. Both link back and become predecessors of the
                // next room, placed at the new column and fork row.
                var splitY = d.qRoom(nextPos.X, nextPos.Y - 1) ? nextPos.Y + 1 : nextPos.Y - 1;
                ModelRoom fork0 = new ModelRoom() {
                    Type = ModelRoom.RoomType.ADVENTURE,
                    Pos = new Grid() { X = nextPos.X, Y = splitY },
                    Adventure = Model.Adventures.SphinxA,
                    Part = r.Part,
                    Depth = r.Depth,
                    QTimedPerfectly = r.QTimedPerfectly
                };
                ModelRoom fork1 = new ModelRoom() {
                    Type = ModelRoom.RoomType.ADVENTURE,
                    Pos = new Grid() { X = splitX, Y = nextPos.Y },
                    Adventure = Model.Adventures.SphinxB,
                    Part = r.Part,
                    Depth = r.Depth,
                    QTimedPerfectly = r.QTimedPerfectly
                };

                r.QTimedPerfectly = false;

                fork0.PrevRooms.Add(r);
                fork1.PrevRooms.Add(r);

                ++i;
                d.Rooms.Insert(i, fork0);
                ++i;
                d.Rooms.Insert(i, fork1);

                fork0.NextRooms.AddRange(r.NextRooms);
                fork1.NextRooms.AddRange(r.NextRooms);

                r.NextRooms.Clear();
                r.NextRooms.Add(fork0);
                r.NextRooms.Add(fork1);

                lastRooms.Add(fork0);
                lastRooms.Add(fork1);

                nextPos.X = splitX;
                nextPos.Y = splitY;

            } else {
                lastRooms.Add(r);

                // The first step goes to column 1; outside the band |Y| ≤ 0.35·X the path steps
                // back toward it when d.qRoom is false there, else moves right. E.g. at X 4, Y 2,
                // 2 > 1.4, so the next room goes to Y 1.
                if (nextPos.X == 0) {
                    nextPos.X = 1;
                } else if (nextPos.Y > 0.35f * nextPos.X && !d.qRoom(nextPos.X, nextPos.Y - 1)) {
                    nextPos.Y--;
                } else if (nextPos.Y < -0.35f * nextPos.X && !d.qRoom(nextPos.X, nextPos.Y + 1)) {
                    nextPos.Y++;
                } else if (Mathf.Abs(nextPos.Y) > 0.35f * nextPos.X) {
                    nextPos.X++;
                } else {
                    // Inside the band, beside a cell d.qRoom reports, the path moves right with
                    // chance 1/8, else away from it; otherwise it heads toward row 0, where
                    // MathUtil.RandomSign picks the side.
                    if ((d.qRoom(nextPos.X, nextPos.Y - 1) || d.qRoom(nextPos.X, nextPos.Y + 1)) &&
                        UnityEngine.Random.value < 0.125f) {
                        nextPos.X++;
                    } else if (d.qRoom(nextPos.X, nextPos.Y - 1)) {
                        nextPos.Y++;
                    } else if (d.qRoom(nextPos.X, nextPos.Y + 1)) {
                        nextPos.Y--;
                    } else if (nextPos.Y > 0) {
                        nextPos.Y--;
                    } else if (nextPos.Y < 0) {
                        nextPos.Y++;
                    } else {
                        nextPos.Y += MathUtil.RandomSign;
                    }
                }
            }
        }

    }

    public override float Act(bool qUndo = false) {
        var l = Logic.I;
        Model m = l.State;
        AudioManager.sayDungeonNumber(m.DungeonId);
        // The dungeon number is shown one-based.
        l.GameView.setDungeonValue(m.DungeonId + 1);
        foreach (var p in m.Players) {
            l.GameView.changeIcon(p.TablePos, Model.Options.BLANK);
        }
        return 0;
    }
}

public class CleanupDungeon : ControlEvent {
    public CleanupDungeon() {
    }

    public override void Do(Control c) {
        var l = Logic.I;
        Model m = l.State;

        // MinDepth of 0 counts as not yet set, so the first result is recorded.
        var depth = m.Dungeon.CurrRooms[0].Depth;
        if (depth < m.TheStats.MinDepth || m.TheStats.MinDepth == 0) {
            m.TheStats.MinDepth = depth;
        }
        if (depth > m.TheStats.MaxDepth) {
            m.TheStats.MaxDepth = depth;
        }

        foreach (var p in m.Players) {
            p.DeepestExplored = Mathf.Max(p.DeepestExplored, p.Visited.Last().Depth);
        }

        // These addEvent calls run inside Do, so they are marked as spawned, and on replay
        // addEvent drops them because they are already in the history.
        if (m.DungeonId < 4) {
            c.addEvent(new BuildDungeon());
            c.addEvent(new RevealRooms());

        } else {
            c.addEvent(new EndGame());
        }

    }

    public override float Act(bool qUndo = false) {
        if (qUndo) { return 0; }

        var l = Logic.I;
        Model m = l.State;
        View v = l.GameView;
        // qPerfect holds unless the current room is an unpoisoned danger warning; then the
        // remaining rooms are revealed and the camera waits 6 s.
        bool qPerfect = m.Dungeon.CurrRooms[0].Type != ModelRoom.RoomType.WARNING ||
            !m.Dungeon.CurrRooms[0].QDanger ||
            m.Dungeon.CurrRooms[0].QPoisoned;

        float delay = qPerfect ? 6 : 0;

        if (qPerfect) { v.Dungeon.revealRemainingRooms(); }

        Camera.main.transform.DOMove(-50 * Vector3.forward, 1.5f, false).OnComplete(() => {
            Logic.I.GameView.swapEntrance();
        }).SetDelay(delay);

        // The reveal delay, the 1.5 s camera move and 2 s more: 9.5 s when qPerfect, else 3.5 s.
        return delay + 1.5f + 2;
    }
}
