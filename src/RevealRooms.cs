/*
 * Reveals the room or rooms the players have just entered. Do rebuilds Dungeon.CurrRooms and hands
 * an unpoisoned spider warning to ScarePlayersOut. Otherwise it fills in the room's gems or loot
 * value, queues PreExecute and averages the expected gem share and lair odds over the rooms ahead.
 * Act later copies those two figures into the dungeon model, updates the view and asks for 1.5s of
 * display time.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RevealRooms : ControlEvent {

    /// <summary>
    /// Set by calculateShareAndOdds during Do and read by Act; they are not computed when Do
    /// returns early for a spider.
    /// </summary>
    private float myCalculatedGemShare, myCalculatedLairOdds;

    public override void Do(Control c) {
        Model m = Logic.I.State;
        // An empty list means the dungeon has just started, so the first room is shown.
        if(m.Dungeon.CurrRooms.Count==0) { m.Dungeon.CurrRooms.Add(m.Dungeon.Rooms[0]);
        } else { m.Dungeon.CurrRooms.Clear();
            // This resolves THIS multiverse, all existing multiverses should keep their own rooms
            foreach(var p in m.Players) {
                ModelRoom pr = p.room();
                // Each occupied room is listed once, in player order, so CurrRooms[0] is the first
                // inside player's room.
                if(p.QInside && !m.Dungeon.CurrRooms.Contains(pr)) {
                    m.Dungeon.CurrRooms.Add(pr);
                }
            }
        }
        // Spider proceeds the loot
        if (m.Dungeon.CurrRooms[0].Type == ModelRoom.RoomType.WARNING &&
            m.Dungeon.CurrRooms[0].QDanger && !m.Dungeon.CurrRooms[0].QPoisoned) {
            // The spider scares players out instead, so PreExecute and the share calculation are
            // skipped.
            Logic.I.addEvent( new ScarePlayersOut());
            return;

        }
        ModelRoom r = m.Dungeon.CurrRooms[0];
        if(r.Type==ModelRoom.RoomType.GEM) {
            r.setGems(m.Dungeon.Bravery);
        } else if(r.Type==ModelRoom.RoomType.LOOT) {
            r.Value = Logic.I.currentLootValue();
            m.UndiscoveredLoot--;
        }  else if(r.Type==ModelRoom.RoomType.ADVENTURE && r.Adventure==Model.Adventures.TwoGemsStayWithPrice) {
            // Ferry fare: Part 2 with 3 players inside gives (5 - 2) × 3 = 9 gems.
            r.Gems=(5-r.Part)*m.Players.Count(p => p.QInside);
        }
        Logic.I.addEvent(new PreExecute());

        // Runs after PreExecute is queued and only sets the fields that Act reads.
        calculateShareAndOdds(m,m.Dungeon);
    }

    private void calculateShareAndOdds(Model m, ModelDungeon d) {
        myCalculatedGemShare=0f;
        myCalculatedLairOdds=0f;
        // First, count down the spiders (to account for inner-outer-inner loops)
        int[] spiders=new int[5];
        int poisonedSpiders=0;
        // Position of the current room, found by reference in Rooms.
        int loc = d.Rooms.FindIndex(r => System.Object.ReferenceEquals(r,d.CurrRooms[0]));
        for(int i = 0; i<=loc; i++) {
            ModelRoom r=d.Rooms[i];
            // spiders is indexed by warning room Id, so Ids must be 0..4.
            if (r.Type == ModelRoom.RoomType.WARNING) {
                // Each poisoned warning cancels a Poison adventure met earlier, leaving
                // poisonedSpiders at 0 when no poison is pending.
                if(r.QPoisoned) {poisonedSpiders--; }
                else { spiders[r.Id]++; }
            }
            if(r.Type == ModelRoom.RoomType.ADVENTURE && r.Adventure == Model.Adventures.Poison) {
                poisonedSpiders++;
            }
        }
        // Then calculate
        for (int i=loc+1; i<d.Rooms.Count; i++) {
            ModelRoom r=d.Rooms[i];
            if (r.Type==ModelRoom.RoomType.GEM) {
                // This also writes Gems on the future room itself.
                r.setGems(d.Bravery);
                myCalculatedGemShare+=r.Gems;
            } else if (r.Type==ModelRoom.RoomType.LOOT) {
                myCalculatedGemShare+=Logic.I.currentLootValue();
            } else if (r.Type==ModelRoom.RoomType.ADVENTURE) {
                if (r.Adventure==Model.Adventures.TwoGemsStayWithPrice) {
                    myCalculatedGemShare+=(5-r.Part)*m.Players.Count(p => p.QInside);
                } else if (r.Adventure==Model.Adventures.CashDispensingButton) {
                    myCalculatedGemShare=myCalculatedGemShare;
                } else if (r.Adventure==Model.Adventures.ThreeCardMonte) {
                    float payout = 1f;
                    // Expected Three Card Monte payout per player: +1/3 at Part 1, -1/3 at Part 2
                    // and 1 otherwise.
                    if(r.Part==1) { payout = 1/3f; }
                    else if(r.Part==2) { payout = -1/3f; }
                    myCalculatedGemShare+=payout*m.Players.Count(p => p.QInside);
                }
            }
            else if(r.Type==ModelRoom.RoomType.WARNING && spiders[r.Id]==1 && poisonedSpiders==0) {
                // A warning ahead counts toward the lair odds when its Id has been passed exactly
                // once and no poison is pending.
                myCalculatedLairOdds++;
            }
        }
        int cnt = d.Rooms.Count-1-loc;
        // Averages over the rooms left; in the last room none are left, and both stay 0.
        if(cnt>0) {
            // With the current room at index 3 of 10, 6 rooms are left, so one counted warning
            // gives odds of 1/6.
            myCalculatedGemShare/=cnt;
            myCalculatedLairOdds/=cnt;
        }
    }

    public override float Act(bool qUndo = false) {
        // An undo skips the display and takes no time.
        if(qUndo) { return 0f;  }
        Logic l = Logic.I; Model m = l.State; View v = l.GameView;
        // Always visible -> only when needed for splitting room
        foreach(ModelRoom r in m.Dungeon.CurrRooms) { v.showRoom(r);  }
        m.Dungeon.GemShare=myCalculatedGemShare;
        m.Dungeon.LairOdds=myCalculatedLairOdds;
        if (m.Dungeon.CurrRooms[0].Adventure != Model.Adventures.LakeCrossingNoChoice) {
            // The surviving fraction shrinks by the lair odds, for example 0.8 × (1 - 0.25) = 0.6;
            // a lake crossing leaves it unchanged.
            m.Dungeon.LivingMultiverses*=(1f-myCalculatedLairOdds);
        }
        if(!m.Dungeon.CurrRooms[0].QDanger || m.Dungeon.CurrRooms[0].QPoisoned) {
            v.setStats(myCalculatedGemShare,myCalculatedLairOdds);
        } else {
            // This doesn't affect the model state
            v.setStats(0,1);
        }
        foreach(var p in m.Players) {
            if(p.QInside) { v.advance(p.TablePos, p.room().Pos); }
            // Every player's expected value is refreshed, inside or not, after the stats above
            // change.
            v.at(p.TablePos).updateExpectedValue();
        }
        return 1.5f; // this is the time to display the room visuals
    }
}
