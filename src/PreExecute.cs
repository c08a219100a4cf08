/*
 * Prepares each newly revealed room before the players choose what to do. Do splits gems, coins
 * and little-people payouts among the players standing in each current room by queuing transfer
 * and delay events on Logic.I. It also rolls the random payouts some adventures need, then queues
 * a menu of options for the first current room. Act plays that room's voice lines and dialog text
 * and adds no display wait of its own. The two coroutines near the end run a monkey theft and a
 * toss-and-catch minigame over several frames through yield waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BUtility;
using DG.Tweening;
using UniExtensions;
using static BUtility.ListUtil;

public class PreExecute : ControlEvent {

    /// <summary>
    /// Upper bound, in seconds, on the duration of a gem or little-people transfer animation in
    /// splitGems.
    /// </summary>
    private static float GEM_SPLIT_TIME = 2f;  // When there is something to split
    /// <summary>
    /// Seconds added for each gem beyond the first before clamping to GEM_SPLIT_TIME, so a 3-gem
    /// split takes 0.5 × 2 = 1s.
    /// </summary>
    private static float SLOWEST_GEM_RATE = 0.5f;  // This is for a single collection

    /// <summary>
    /// Extra wait queued after the per-room splits: 1s for each room where splitGems queued
    /// something, plus 6s for each Three Card Monte room.
    /// </summary>
    private float myDelay;

    /// <summary>
    /// Queues events in a fixed order: the splits and their delays for every current room, then one
    /// combined EDelay, then the choice menu for CurrRooms[0] only.
    /// </summary>
    public override void Do(Control c)
    {
        Model m = Logic.I.State;

        // Gems/coins/wandering monkeys
        foreach (var r in m.Dungeon.CurrRooms) {
            // splitGems queues its own transfers, so a true result only lengthens the shared delay
            // queued below.
            if (splitGems(r)) { myDelay += 1f; }
            // Coin rooms get a transfer and a wait of its duration plus 0.5s, and the adventure
            // branches below are checked only for rooms without coins.
            if (r.Coins > 0) {
                DungeonPlayerTransfer dpt = new DungeonPlayerTransfer();
                splitCoins(r,dpt);
                Logic.I.addEvent(dpt);
                Logic.I.addEvent(new EDelay(dpt.Duration + 0.5f));
            } else if (r.Type == ModelRoom.RoomType.ADVENTURE && r.Adventure==Model.Adventures.CashDispensingButton) {
                if(MathUtil.RandomBool) {
                    // Decides which button pays and which takes: at Part 2 the payouts are {4, -4}
                    // or {-4, 4}, matching the 2*Part amount shown in Act.
                    m.Dungeon.TransientPayouts=new int[]{2*r.Part,-2*r.Part};
                } else {
                    m.Dungeon.TransientPayouts=new int[]{-2*r.Part,2*r.Part};
                }
            } else if (r.Type == ModelRoom.RoomType.ADVENTURE && r.Adventure==Model.Adventures.ThreeCardMonte) {
                // Leaves time for the card routine that Act opens through threeCardMonteDialog.
                myDelay += 6f;
            }            
        }
        if (myDelay > 0f) {
            Logic.I.addEvent(new EDelay(myDelay));
        }

        // Only the first current room decides the menu and Act's sounds, even when the players are
        // spread over several rooms.
        ModelRoom room = m.Dungeon.CurrRooms[0];
        // Gem rooms get the same leave/stay menu that warning and loot rooms get below.
        if (room.Type == ModelRoom.RoomType.GEM) {
            Logic.I.addEvent( new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.STAY} });
		}

        // Push leave/stay menu for this room
		if(ListUtil.In(room.Type, new ModelRoom.RoomType[]{ModelRoom.RoomType.WARNING, ModelRoom.RoomType.LOOT})) {
                Logic.I.addEvent( new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.STAY} });
        // Push leave/stay + other for adventures
        } else if (room.Type == ModelRoom.RoomType.ADVENTURE) {
            if (room.Adventure == Model.Adventures.Banker) {
                Logic.I.addEvent( new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.STAY, 
                            Model.Options.BANKER_A, Model.Options.BANKER_B, Model.Options.BANKER_C}
                    });
            } else if (room.Adventure == Model.Adventures.Rumor) {
                Logic.I.addEvent( new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.STAY}});
                    // Counted when the menu is queued, whatever the players then choose.
                    m.TheStats.SpiderLairReports++;
            } else if (room.Adventure == Model.Adventures.TwoGemsStayWithPrice) {
                List<Model.Options> list = new List<Model.Options>{Model.Options.LEAVE};
                // The stay option is picked by room.Part, which also sets the ferry price of 5 -
                // Part gems per player used in Act and in RevealRooms.
                list.Add(room.Part.FastSwitch( Model.Options.STAY, 
                    Model.Options.STAY_FOR_4, Model.Options.STAY_FOR_3, Model.Options.STAY_FOR_2));

                Logic.I.addEvent(new AskAndWait { Options = list});
            } else if (room.Adventure == Model.Adventures.LakeCrossingNoChoice) {
                // No menu here: after 1.5s every seat is sent STAY straight to PostExecute,
                // whether or not that player is inside. A replay has that PostExecute already.
                if (!c.QReprocessingEvents) DOVirtual.DelayedCall(1.5f, delegate() {
                    PostExecute p = new PostExecute();
                    for(int i=0; i<Model.MAX_PLAYERS; i++) {
                        p.SelectedOptions[i]=Model.Options.STAY;
                    }
                    Logic.I.addEvent(p);
                });
                m.TheStats.LavaLakesCrossed++;
            } else if (room.Adventure==Model.Adventures.CashDispensingButton) {
                Logic.I.addEvent(new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.BUTTON_A, Model.Options.BUTTON_B}});
            } else if (room.Adventure==Model.Adventures.ThreeCardMonte) {
                Logic.I.addEvent(new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.CARD_1, Model.Options.CARD_2, Model.Options.CARD_3}});
            } else if (room.Adventure==Model.Adventures.Sphinx) {
                Logic.I.addEvent(new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.SPHINX_A, Model.Options.SPHINX_B}});
            } else if (ListUtil.In(room.Adventure, new Model.Adventures[]{Model.Adventures.SphinxA, Model.Adventures.SphinxB})) {
                Logic.I.addEvent(new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.STAY}});
            } else if (room.Adventure==Model.Adventures.Mushroom) {
                // Rolls a single random sign into TransientPayouts before the players decide
                // whether to eat.
                m.Dungeon.TransientPayouts = new int[]{ MathUtil.RandomSign };
                Logic.I.addEvent(new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.STAY, Model.Options.EAT_MUSHROOM}});
            } else if (room.Adventure==Model.Adventures.Poison) {
                Logic.I.addEvent(new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.STAY}});
                        m.TheStats.SpidersKilled++;
            } else if (room.Adventure==Model.Adventures.DealWithDevil) {
                Logic.I.addEvent(new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.STAY, 
                            Model.Options.DEAL_A, Model.Options.DEAL_B, Model.Options.DEAL_C}
                    });
            } else if (room.Adventure==Model.Adventures.LittlePeople) {
                // Rolls one value with MathUtil.RandomRange(3) into TransientPayouts before the
                // menu is shown.
                m.Dungeon.TransientPayouts = new int[]{ MathUtil.RandomRange(3) };
                Logic.I.addEvent(new AskAndWait { Options = new List<Model.Options>
                        {Model.Options.LEAVE, Model.Options.STAY, Model.Options.TAKE_LITTLE_PERSON}});
            }
        }
    }
    /// <summary>
    /// Apart from the rumor branch, which sets Dungeon.RumorLeave, this only plays audio and
    /// updates the view; qUndo is not consulted, and returning 0 adds no display wait.
    /// </summary>
    public override float Act(bool qUndo=false)
    {
        // View handling of special sounds
        Logic l = Logic.I; Model m = l.State; View v = l.GameView;
        ModelRoom r = m.Dungeon.CurrRooms[0];

		if(r.Type == ModelRoom.RoomType.WARNING) {
	        // A poisoned warning room stays silent.
	        if (!r.QPoisoned) {
	            AudioManager.sayWarning(r.WarningLevel); }
        } else if(r.Type == ModelRoom.RoomType.LOOT) {
	        AudioManager.playArtifact();
	    } else if (r.Type == ModelRoom.RoomType.GEM){
            // The tutorial dialog opens only in the first room of dungeon 0.
            if (m.DungeonId == 0 && r.Depth == 0) { 
                v.openingTutorialDialog(true); }
        } else if (r.Type == ModelRoom.RoomType.ADVENTURE) {
            if (r.Adventure == Model.Adventures.Rumor) {
                AudioManager.sayScout();
                processRumorAndPreprocessAI(m,v);
            } else if (r.Adventure == Model.Adventures.TwoGemsStayWithPrice) {
                if (r.Part == 1) {
                    AudioManager.sayTutorialFerry(); }
                // At Part 1 this reads 4 gems, the same (5 - Part) per player that RevealRooms
                // puts into the room's Gems.
                v.adventureDialogText("I can ferry you across the lava for " + (5 - r.Part) + " gems each.");
            } else if (r.Adventure==Model.Adventures.CashDispensingButton) {
                if (r.Part == 1) {
                    AudioManager.sayTutorialSunMoon(); }
                v.adventureDialogText("One gives "+(2*r.Part)+" gems, the other takes the same.");
            } else if (r.Adventure==Model.Adventures.ThreeCardMonte) {
                v.threeCardMonteDialog(true,r.Part);
            } else if (r.Adventure==Model.Adventures.Banker) {
                AudioManager.sayBanker();
            } else if (r.Adventure==Model.Adventures.Sphinx) {
                if (r.Part == 1) {
                    AudioManager.sayTutorialSphinx(); }
            } else if (r.Adventure==Model.Adventures.Mushroom) {
                if (r.Part == 1) {
                    AudioManager.sayTutorialMushroom(); }
                v.adventureDialogText("Eating a mushroom alters your share of gems for this dungeon.");
            } else if (r.Adventure==Model.Adventures.Poison) {
                if (r.Part == 1) {
                    AudioManager.sayTutorialPoison(); }
                v.adventureDialogText("The spider you would normally encounter is now dead.");
            } else if (r.Adventure==Model.Adventures.DealWithDevil) {
                v.adventureDialogText("I'll make you a deal: I'll deliver money to your chest but you have to stay for a while.");
            } else if (r.Adventure==Model.Adventures.LittlePeople) {
                v.adventureDialogText("Carry a Little Person further into the dungeon: Queens pay gems, Changlings take gems.");
            }
        }
        return 0f;
    }

    /// <summary>
    /// Returns true when any gem or little-people transfer was queued. Gem rooms weight players
    /// by SharePower, doubling per step from 1 at -2 to 16 at +2; every other room splits evenly.
    /// </summary>
    private bool splitGems(ModelRoom r) {
        Dictionary<int, int> powerMap;
        if(r.Type==ModelRoom.RoomType.GEM) {
            powerMap=new Dictionary<int, int>(){ {-2,1},{-1,2},{0,4},{1,8},{2,16} };
        } else {
            powerMap=new Dictionary<int, int>(){ {-2,1},{-1,1},{0,1},{1,1},{2,1} };
        }
        // Players are matched to this room by grid position, so each room in CurrRooms is split
        // only among its own occupants.
        List<Player> inRoom = Logic.I.State.Players.Where(p => p.QInside && p.room().Pos == r.Pos).ToList();
        // Gems
        int totalPower = inRoom.Sum(p => powerMap[p.SharePower]);
        // SharePower must be -2..2 or the lookup throws; a gem room with 10 gems and players at
        // SharePower 0 and 1 gives 10 / (4 + 8). With nobody inside this float division is by 0,
        // but the loop below then never runs and nothing is queued.
        float gemValue = (float)r.Gems / totalPower;
        int maxGems = 0;
        int maxLittlePeople = 0;
        DungeonPlayerTransfer gemDpt = new DungeonPlayerTransfer();
        DungeonPlayerTransfer lpDpt = new DungeonPlayerTransfer();
        foreach (var p in inRoom) {
            // Flooring drops fractions: continuing the example, 10/12 per power gives 3 and 6
            // gems, and the leftover gem is not handed out here.
            int earn = Mathf.FloorToInt(gemValue * powerMap[p.SharePower]);
            if (earn > 0) {
                gemDpt.quickGems(earn,r.Pos,p.TablePos);
                maxGems=Mathf.Max(earn,maxGems);
            }
            // Little people
           int diff = p.LittlePeopleQueens - p.LittlePeopleChanglings;
            // More queens than changelings pays the difference in free gems; more changelings than
            // queens takes gems.
            if(diff > 0) {
                lpDpt.quickFreeGems(diff,r.Pos,p.TablePos);
                maxLittlePeople=Mathf.Max(maxLittlePeople,diff);
            } else if (diff < 0) {
                // A player cannot lose more than they hold plus what this split gives them, so
                // InHand 1, earn 2 and diff -5 take 3.
                int bounty = Mathf.Min(p.InHand+earn,-diff);
                if(bounty > 0) {
                    lpDpt.PayeeShare.Add(p.TablePos,bounty);
                    if(lpDpt.PayeeLocations==null) { lpDpt.PayeeLocations=new List<Grid>(); }
                    // One payee location per gem taken, all at this room's position.
                    for(int i=0;i<bounty;i++) {
                        lpDpt.PayeeLocations.Add(r.Pos);
                    }
                    maxLittlePeople=Mathf.Max(maxLittlePeople,bounty);
                }
            } 
        }
        if (maxGems > 0) {
            // The largest earning sets the time: 1 gem gives the 0.01s floor, 3 gems give 1s, and
            // 6 gems would give 2.5s but are capped at 2s.
            gemDpt.Duration = Mathf.Clamp(SLOWEST_GEM_RATE * (maxGems-1), 0.01f, GEM_SPLIT_TIME);
            Logic.I.addEvent(gemDpt); }
        if(maxLittlePeople>0) {
            lpDpt.Duration = Mathf.Clamp(SLOWEST_GEM_RATE * (maxLittlePeople-1), 0.01f, GEM_SPLIT_TIME);
            // The little-people transfer waits for the gem transfer plus 1.25s, for example 0.5 +
            // 1 + 1.25 = 2.75s after a 1s gem split.
            float delay=0.5f+((maxGems>0)?(gemDpt.Duration+1.25f):0f); // 0.5s transition
            Logic.I.addEvent(new EDelay(delay));
            Logic.I.addEvent(lpDpt); 
        }
        return maxGems>0 || maxLittlePeople>0;
    }
    /// <summary>
    /// Splits the room's coins evenly among its occupants into the caller's transfer, whose
    /// duration grows by 0.1s per coin in each share.
    /// </summary>
    private void splitCoins(ModelRoom r, DungeonPlayerTransfer dpt) {
        // Coins
        List<Player> inRoom = Logic.I.State.Players.Where(p => p.QInside && p.room().Pos == r.Pos).ToList();
        // Give away the coins
        int share = inRoom.Count == 0 ? 0 : r.Coins / inRoom.Count;
        // Fewer coins than players, or nobody inside, means nobody gets any, and the coins stay in
        // the room.
        if (share == 0) {
            return; }
        // Integer division: 5 coins for 2 players give 2 each and a 0.2s transfer, and the odd
        // coin is not given out here.
        dpt.Duration = 0.1f * share;
        dpt.quickCoins(share, r.Pos, inRoom.ConvertAll(ip => ip.TablePos).ToArray());
    }
    /// <summary>
    /// Builds a noisy spider distance for the scout's dialog and stores a derived depth in
    /// Dungeon.RumorLeave.
    /// </summary>
    private void processRumorAndPreprocessAI(Model m, View v) {
        // Find the right dialogue and send it to the view
        int window = 8;
        // Part sets the noise window: 8 by default, 5 for Part 2 and 2 for Part 3, so higher parts
        // give tighter hints.
        if (m.Dungeon.CurrRooms[0].Part == 2) {
            window = 5;
        } else if (m.Dungeon.CurrRooms[0].Part == 3) {
            window = 2;
        }
        int pos = m.Dungeon.CurrRooms[0].Depth;
        // Add in a little noise
        int spider = m.Dungeon.Rooms.FindIndex(mr => { 
            return mr.QDanger==true; });
        // Integer Random.Range excludes its upper bound, hence window + 1 to allow noise up to
        // +window.
        spider += UnityEngine.Random.Range(-window,window+1);
        int delta = spider-pos;
        // Near rumors give only an upper bound. With window 5 and pos 3, a noisy spider at 8 gives
        // delta 5 and "no more than 10 spaces", while one at 14 gives delta 11 and "between 6 and
        // 16".
        if(delta-window <= 1) {
            v.adventureDialogText("The Spider is no more than "+(delta+window)+" space"+((delta+window==1)?"":"s")+" away.");
        } else {
            v.adventureDialogText("The Spider is between "+(delta-window)+" and "+(delta+window)+" spaces away.");
        }
        // Equals the noisy spider index minus half the window, rounded down: 14 - 5/2 = 12 in the
        // second example.
        m.Dungeon.RumorLeave=pos+delta-window/2;
    }
    
    /// <summary>
    /// Coroutine that gives AI players a watchful deadline, waits, robs whoever was slowest and
    /// shows the option menu again for every inside player.
    /// </summary>
    private System.Collections.IEnumerator monkeyLairEvents() {
        Model m = Logic.I.State;
        // Give the players a chance to be watchful
        foreach(var p in m.Players.Where(p => p.QInside)) {
            if(p.QAI) {
                // Less attention means later watchfulness: Attention 1 gives 0.5–0.7s and
                // Attention 0 gives 4.5–4.7s.
                float check = (1f-p.AI.Attention)*4 + 0.5f  + UnityEngine.Random.value*0.2f;
                p.WatchfulTime = Time.time+check;
            }
        }
        int numInside = m.Players.Count(p => p.QInside);
        // Groups get a longer wait before the monkey strikes.
        yield return new WaitForSeconds(numInside>1?2.5f:1.5f);
        AudioManager.sayMonkey();
        DungeonPlayerTransfer dpt = new DungeonPlayerTransfer { Duration=0.1f};
        // Outside players count as 0, so they cannot supply the latest time.
        float latestTime=m.Players.Max(p => p.QInside ? p.WatchfulTime : 0f);
        Debug.Log(latestTime);
        foreach(var p in m.Players.Where(p => p.QInside)) {
            // A lone player is robbed if still not watchful when the monkey arrives; in a group,
            // whoever has the latest watchful time is robbed, ties included.
            if(numInside == 1 && latestTime > Time.time || numInside>1 && (Mathf.Approximately(latestTime,p.WatchfulTime))) {
                // Takes a quarter of the hand, rounded up, so 10 gems in hand lose 3.
                int amt = Mathf.CeilToInt(p.InHand/4f);
                // Using the current duration as the minimum lets the transfer only lengthen, up to
                // 0.75s, to fit the largest theft.
                dpt.Duration = Mathf.Clamp(amt*0.1f, dpt.Duration, 0.75f);
                dpt.quickRemit(amt,p.room().Pos,p.TablePos);

                    Debug.Log("remit");
                m.TheStats.MonkeyLoot+=amt;
                p.GemsTaken += amt;
                    Logic.I.GameView.at(p.TablePos).animateThievingMonkey();
            }
            if(p.QInside) {
                Logic.I.GameView.at(p.TablePos).OptionMenu.optionVisibility(true,true,false,false);
            }
        }
        // Queued even when nobody was robbed.
        Logic.I.addEvent(dpt);
    }
    /// <summary>
    /// Coroutine for the catch minigame: it builds one shared throw schedule, waits for every
    /// player to finish, pays out caught gems and coins, then asks leave or stay.
    /// </summary>
    private System.Collections.IEnumerator tossCatchEvents(int difficulty) {
        foreach(var p in Logic.I.State.Players.Where(p => p.QInside)) {
            p.QInMinigame = true;
            p.CaughtCoins = 0;
            p.CaughtGems = 0;
            Logic.I.GameView.at(p.TablePos).showTossCatchMinigame(true);
            
        }
        yield return new WaitForSeconds(1f);
        int gems = 5;
        int coins = difficulty;
        // Difficulty 2 gives 5 gems, 2 coins and 11 webs.
        int webs = gems + coins + difficulty*difficulty;
        List<ViewMiniGameCatch.TossedObject> tossedObjs = new List<ViewMiniGameCatch.TossedObject>();
        // One gem and one coin are held back so that after the shuffle the sequence opens with a
        // gem and closes with a coin; with difficulty 0 that closing coin is the only one.
        for(int i = 0;i<gems-1;i++) {
            tossedObjs.Add(new ViewMiniGameCatch.TossedObject{ What=ViewMiniGameCatch.TossedObject.Type.Gem});
        }
        for(int i = 0; i<coins-1; i++) {
            tossedObjs.Add(new ViewMiniGameCatch.TossedObject{ What=ViewMiniGameCatch.TossedObject.Type.Coin});
        }
        for(int i = 0; i<webs;i++) {
            tossedObjs.Add(new ViewMiniGameCatch.TossedObject{ What=ViewMiniGameCatch.TossedObject.Type.Web});
        }
        tossedObjs.Shuffle();
        tossedObjs.Insert(0,new ViewMiniGameCatch.TossedObject{ What=ViewMiniGameCatch.TossedObject.Type.Gem});
        tossedObjs.Add(new ViewMiniGameCatch.TossedObject{ What=ViewMiniGameCatch.TossedObject.Type.Coin});
        // Throws come closer together as difficulty rises: 0.85s apart at difficulty 0 and 0.45s
        // at 2.
        float spacing=0.85f-0.2f*difficulty;
        for(int i=0;i<tossedObjs.Count;i++) {
            ViewMiniGameCatch.TossedObject o = tossedObjs[i];
            // Each object drops from height 264 in one of the lanes spaced 48 apart, counted from
            // -96.
            o.Where=(-96+48*MathUtil.RandomRange(5))*Vector3.right+264f*Vector3.up;
            // Each throw comes 0.02s earlier than even spacing for every object before it.
            o.When=spacing*(i+1)-0.02f*i;
            // Later objects fall faster, and the extra speed per index is picked by difficulty
            // through FastSwitch.
            o.YVel=-72*difficulty-difficulty.FastSwitch(0,3,5,9)*i;
        }
        foreach(var p in Logic.I.State.Players.Where(p => p.QInside)) {
            // All players get the same list, so they face the same throws.
            Logic.I.GameView.at(p.TablePos).playTossCatch(tossedObjs,difficulty);
        }
        // Resumes only when every player's QInMinigame has been cleared.
        yield return new WaitWhile(() => Logic.I.State.Players.Any(p => p.QInMinigame));
        yield return new WaitForSeconds(1f);
        DungeonPlayerTransfer dpt = new DungeonPlayerTransfer {Duration = 1f};
        foreach (var p in Logic.I.State.Players.Where(p => p.QInside)) {
            Logic.I.GameView.at(p.TablePos).showTossCatchMinigame(false);
            dpt.quickGems(p.CaughtGems, p.room().Pos, p.TablePos);
            dpt.quickCoins(p.CaughtCoins, p.room().Pos, p.TablePos);
        }
        // Waits for the payout animation only when something was caught.
        if (dpt.qWork()) {
            Logic.I.addEvent(dpt);
            yield return new WaitForSeconds(dpt.Duration + 1.6f);
        }
        foreach (var p in Logic.I.State.Players.Where(p => p.QInside)) {
            ViewPlayer vp = Logic.I.GameView.at(p.TablePos);
            // Refreshes the hand and chest displays from the model before the menu.
            vp.setInHand(p.InHand);
            vp.setInChest(p.InChest);
        }
        Logic.I.addEvent( new AskAndWait { Options = new List<Model.Options>
                {Model.Options.LEAVE, Model.Options.STAY}});     
    }
}
