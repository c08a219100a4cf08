/*
 * Holds game state: nine fixed seats with per-seat settings, the players actually in the game, the
 * current dungeon, the chosen adventures and persisted statistics.
 */
using System.Collections.Generic;
using UnityEngine;

public class Model
{
	static public int MAX_PLAYERS = 9;

    public List<Player> Players;					// players in the current game
	public int DungeonId = -1;
	public ModelDungeon Dungeon;
	public int UndiscoveredLoot = 3;
	public int SoldLoot = 0;

	public List<Adventures> TheAdventures;
	public Statistics TheStats;

	// player setup
	public Player[] myPotentialPlayers = new Player[MAX_PLAYERS];   // players allowed to play/control status for each player.

	public Model()
	{
		for (int i = 0; i < MAX_PLAYERS; i++)
		{
			// Every seat starts as a human player who is not playing; StartGame later copies the
			// playing seats into Players.
			myPotentialPlayers[i] = new Player {TablePos = i, QAI = false, QPlaying = false};
		}

		TheStats = Statistics.load();
	}

	public Player at(int tablePos)
	{
		// Returns null when no current player sits at that seat.
		return Players.Find(p => p.TablePos == tablePos);
	}

	/// <summary>
	/// AdventureGenerator stores these as ints in PlayerPrefs, so the explicit values must stay
	/// stable.
	/// </summary>
	public enum Adventures
	{
		Banker = 0,
		CashDispensingButton = 2,
		TwoGemsStayWithPrice = 3,
		LakeCrossingNoChoice = 4,
		ThreeCardMonte = 5,
		Sphinx = 6,

		SphinxA = 7,
		SphinxB = 8,

		Rumor = 9,
		Mushroom = 10,
		Poison = 11,
		DealWithDevil = 13,
		LittlePeople = 14,
	}

	public enum Options
	{
		BLANK,
		SELECTING,
		NULL_SELECTION,
		NON_NULL_SELECTION,
		WATCHFUL,
		STAY = 8,
		LEAVE,
		SPHINX_A, SPHINX_B,
		BANKER_A, BANKER_B, BANKER_C,
		STAY_FOR_2 = 16,
		BUTTON_A, BUTTON_B,
		CARD_1, CARD_2, CARD_3,
		EAT_MUSHROOM,
		WHITE_CIRCLE,
		STAY_FOR_3,
		STAY_FOR_4,

		PLAY_BACKGROUND = 27,

		EXIT_OR_CLOSE,
		ADD_PLAYER,
		REMOVE_PLAYER,
		AI_CONTROLLED,

		DEAL_A,
		DEAL_B,
		DEAL_C,

		TAKE_LITTLE_PERSON,
	}

}
