/*
 * Control events for starting a game and for players leaving the dungeon. Each one splits its work
 * the same way. Do changes the Model and queues follow-up events. Act drives the View, such as
 * animations, sounds and coroutines, and returns 0. The Model and View are both reached through
 * Logic.I. Leaving is handled in two ways: players can walk out by choice, or a spider can scare
 * out everyone still inside.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BUtility;
using UniExtensions;
using UnityEngine;
using DG.Tweening;

public class ScarePlayersOut : ControlEvent
{
	static private float WALK_OUT_TIME = 5f;

	/// <summary>
	/// Queues the gem transfer, then a full WALK_OUT_TIME delay, then dungeon cleanup. The
	/// transfer's Duration, 5 − 1.6 = 3.4 s, ends before that delay does.
	/// </summary>
	public override void Do(Control c)
	{
		Model m = Logic.I.State;

		DungeonPlayerTransfer dpt = new DungeonPlayerTransfer {Duration = WALK_OUT_TIME - 1.6f, QSpiderPayee = true};
	    dpt.PayeeLocations = new List<Grid>();

		m.TheStats.SpiderLairsDiscovered++;

		foreach (Player p in m.Players.Where(p => p.QInside))
		{
				p.ScaredCount++;

				p.GemsTaken += p.InHand;
			    p.SharePower = 0;
			    p.LittlePeopleQueens = 0;
			    p.LittlePeopleChanglings = 0;
				// Each gem in hand gets one payee location at the player's current room, so the
				// transfer can show one gem per entry.
				dpt.PayeeShare.Add(p.TablePos, p.InHand);

				for (int i = 0; i < p.InHand; i++)
				{
					dpt.PayeeLocations.Add(p.room().Pos);
				}

			m.TheStats.SpiderStolen += p.InHand;
		}

		c.addEvent(dpt);
        c.addEvent(new EDelay(WALK_OUT_TIME));
        c.addEvent(new CleanupDungeon());
	}

	public override float Act(bool qUndo = false)
	{
		Model m = Logic.I.State;
		ModelDungeon d = m.Dungeon;
		View v = Logic.I.GameView;

		AudioManager.playSpider();

		foreach ( Player p in m.Players.Where(p => p.QInside) )
		{
			v.retreat( p.TablePos, WALK_OUT_TIME );
		}

		var spider = v.TheSpider;
		spider.SetActive(true);

		// spider walks back out through the dungeon:
		var thisRoom = d.CurrRooms[0].NextRooms[0];
		spider.transform.position = new Vector3(thisRoom.Pos.X *6, thisRoom.Pos.Y *6, 0);
		List<Vector3> spiderPath = new List<Vector3>();

		// Follows the first previous room at each step back to a room with none, then exits at
		// (−6, 0); the tween runs 7.75 s and hides the spider when done.
		while (thisRoom.PrevRooms.Count > 0)
		{
			thisRoom = thisRoom.PrevRooms[0];
		    spiderPath.Add(new Vector3(thisRoom.Pos.X*6, thisRoom.Pos.Y*6 , 0) );
		}
		spiderPath.Add(6*Vector3.left);

		spider.GetComponentInChildren<Animator>().SetTrigger("run");

		spider.transform.DOPath(spiderPath.ToArray(), WALK_OUT_TIME + 2.75f , PathType.CatmullRom, PathMode.TopDown2D , 20, Color.red)
			.SetEase(Ease.Linear)
			.SetLookAt(0.01f)
			.OnComplete(()=> spider.SetActive(false));

		return 0;
	}
}

public class StartGame : ControlEvent
{
	/// <summary>
	/// The adventures drawn when the game started, kept so a replay plays the same ones.
	/// </summary>
	public List<Model.Adventures> TheAdventures;

	public override void Do(Control c)
	{
		Model m = Logic.I.State;
		m.Players = new List<Player>();
		for ( int i = 0; i < Model.MAX_PLAYERS; i++ )
		{
			// Fills Players in seat order with only the seats marked as playing.
			if ( m.myPotentialPlayers[i].QPlaying )
				m.Players.Add(m.myPotentialPlayers[i]);
		}
		Logic.I.NumPlayers = m.Players.Count;

		// A null list means a fresh game: five adventures are drawn, ordered least-used first,
		// then shuffled. A list that is already set is reused as is.
		if (TheAdventures == null)
		{
			TheAdventures = new List<Model.Adventures>(AdventureGenerator.adventures());
			TheAdventures.Shuffle();
		}
		m.TheAdventures = TheAdventures;

		// Follow-ups go through Logic.I.addEvent rather than the passed Control.
		Logic.I.addEvent(new BuildDungeon());
		Logic.I.addEvent(new RevealRooms());
	}

	public override float Act(bool qUndo = false)
	{
		View v = Logic.I.GameView;

		v.initializePlayerAreas(Logic.I.State);
		v.campPlayers(Logic.I.State);

		return 0;
	}
}

public class TransferToChest : ControlEvent
{
	public List<int> LeavingPlayers;
	public int Cap;

	/// <summary>
	/// The stat is always credited. The model is changed directly only while events are being
	/// reprocessed. Otherwise rapidTransfer in Act moves the gems.
	/// </summary>
	public override void Do(Control c)
	{
		Model m = Logic.I.State;

		foreach (int p in LeavingPlayers)
		{
			m.TheStats.GemsLooted += m.at(p).InHand;
		}

		if (c.QReprocessingEvents)
		{
			foreach (int p in LeavingPlayers)
			{
				Player player = m.at(p);
				player.InChest += player.InHand;
				player.InHand = 0;
			}
		}
	}

	public override float Act(bool qUndo = false)
	{
		View v = Logic.I.GameView;

		foreach (int p in LeavingPlayers)
		{
			Player player = Logic.I.State.at(p);
			ViewPlayer viewPlayer = v.PlayerAreas[p];

			v.StartCoroutine(rapidTransfer(player, viewPlayer));
		}
		return 0;
	}

	/// <summary>
	/// Moves one gem per 0.02 s step from hand to chest, updating the model and the player's
	/// display together; 10 gems take at least ten steps.
	/// </summary>
	IEnumerator rapidTransfer(Player p, ViewPlayer pa)
	{
		while (p.InHand > 0)
		{
			p.InHand -= 1;
			p.InChest += 1;

			pa.setInHand(p.InHand);
			pa.setInChest(p.InChest);

			yield return myDelay;
		}
	}

	/// <summary>
	/// One shared WaitForSeconds instance is reused by every running transfer.
	/// </summary>
	static private WaitForSeconds myDelay = new WaitForSeconds(0.02f);
}

public class WalkPlayersOut : ControlEvent
{
	static private float WALK_OUT_TIME = 3.5f;

	public List<int> LeavingPlayers;

    public override void Do(Control c)
    {
        Model m = Logic.I.State;

	    // Bravery drops when fewer than a third of the players, rounded up, leave; with 5 players
	    // ceil(5/3)=2, so a lone leaver lowers it.
	    if ( LeavingPlayers.Count < Mathf.CeilToInt(Logic.I.NumPlayers / 3f) )
		    m.Dungeon.Bravery --;

		List<Grid> gems = new List<Grid>();			// places where gems are to be
		List<Grid> loots = new List<Grid>();		// places where loot pays out
		Dictionary<Grid, int> coins = new Dictionary<Grid, int>();

		List<ModelRoom> row = new List<ModelRoom>();
		row.AddRange(m.Dungeon.CurrRooms);
		List<ModelRoom> next;
		// Walks from the current rooms back through PrevRooms one row at a time, removing
		// duplicates by position within each new row, until rooms with no previous room are
		// reached.
		while (row.Count > 0)
		{
			next = new List<ModelRoom>();
			foreach (ModelRoom thisRoom in row)
			{
				if ( thisRoom.Type == ModelRoom.RoomType.ADVENTURE && 
					(thisRoom.Adventure == Model.Adventures.SphinxA || thisRoom.Adventure == Model.Adventures.SphinxB ) )
				{
					// sphinx rooms pay out coins instead of gems.
					coins.Add(thisRoom.Pos, thisRoom.Coins);
				}
				else
				{
					for (int i = 0; i < thisRoom.Gems; i++)
					{
						gems.Add(thisRoom.Pos);
					}
				}

				if ( thisRoom.Type == ModelRoom.RoomType.LOOT && thisRoom.Value > 0 )
				{
					loots.Add(thisRoom.Pos);
				}

				foreach (ModelRoom pr in thisRoom.PrevRooms)
				{
					if (!next.Any(tr => tr.Pos == pr.Pos))
						next.Add(pr);
				}
			}

			row = next;
		}
		// Integer division leaves the remainder unassigned; 7 gems and 2 leavers give 3 each.
		// LeavingPlayers must be non-empty.
		int gemShare = gems.Count / LeavingPlayers.Count;
		int lootShare = loots.Count / LeavingPlayers.Count;

		// Queued in order: chest transfer, walk-out delay, then the dungeon payout built below.
		Logic.I.addEvent(new TransferToChest {LeavingPlayers = LeavingPlayers}, true);
        Logic.I.addEvent(new EDelay(WALK_OUT_TIME), true);

		DungeonPlayerTransfer dpt = new DungeonPlayerTransfer {Duration = WALK_OUT_TIME - 1.6f};
		dpt.GemLocations = gems;
		dpt.LootLocations = loots;
		LeavingPlayers.ForEach( p => { Player player = m.at(p);
		    player.SharePower = 0;
		    player.LittlePeopleQueens = 0;
		    player.LittlePeopleChanglings = 0;
			dpt.GemShare.Add(p, gemShare);	dpt.LootShare.Add(p, lootShare); } );

		// determines how many coins are there and then determines payouts.
		foreach (KeyValuePair<Grid,int> kvp in coins )
		{
			Grid where = kvp.Key;
			int coinsDealt = kvp.Value;
			// Only leaving players who visited this sphinx room split its coins; 7 coins and 2
			// such players give 3 each, and a room nobody visited is skipped.
			int[] coinRecipients = LeavingPlayers.Where(lp => m.at(lp).Visited.Any(mr => mr.Pos == where)).ToArray();

			if ( coinRecipients.Length == 0 )
				continue;

			int coinShare = coinsDealt / coinRecipients.Length;
			dpt.quickCoins(coinShare, where, coinRecipients);
		}

		Logic.I.addEvent(dpt, true);
    }

    public override float Act(bool qUndo = false)
    {
		View v = Logic.I.GameView;

		foreach (int p in LeavingPlayers)
		{
			v.retreat( p, WALK_OUT_TIME );
		}

		return 0;
    }
}
