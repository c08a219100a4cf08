/*
 * Holds the dungeon as a graph of rooms linked by NextRooms and PrevRooms, plus dungeon-wide
 * counters, and looks rooms up by coordinate. Both lookups scan the full list. roomAt returns null
 * when no room is at that position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModelDungeon
{
	public List<ModelRoom> Rooms = new List<ModelRoom>();
	public List<ModelRoom> CurrRooms = new List<ModelRoom>();

	public int UndiscoveredLoot        = 0;

	public int Bravery                 = 0;
	public float GemShare              = 0;
	public float LairOdds              = 0;
	public float LivingMultiverses     = 0;

	/// <summary>
	/// Excluded from serialization. It defaults to int.MaxValue rather than zero.
	/// </summary>
	[System.NonSerialized] public int RumorLeave = int.MaxValue;
	[System.NonSerialized] public int[] TransientPayouts;


	public bool qRoom(int x, int y)
	{
		return Rooms.Any(r => r.Pos.X == x && r.Pos.Y == y);
	}

	public ModelRoom roomAt(int x, int y)
	{
		return Rooms.Find(r => r.Pos.X == x && r.Pos.Y == y);
	}
	
	public ModelRoom roomAt(Grid xy)
	{
		return roomAt(xy.X, xy.Y);
	}
}

public class ModelRoom
{
	public enum RoomType
	{
		GEM,
		LOOT,
		WARNING,
		ADVENTURE,
	}

	public int Depth;
	public RoomType Type;
	public Grid Pos = new Grid();

	public int Gems = 0;
	public int Coins = 0;
	public int CardId = 0;

	public int Value	= 0;

	public int Id = 0;
	public int WarningLevel = 0;
	public bool QTimedPerfectly = false;

	public List<ModelRoom> NextRooms = new List<ModelRoom>();
	public List<ModelRoom> PrevRooms = new List<ModelRoom>();

	public bool QDanger;

	public bool QPoisoned;

	public Model.Adventures Adventure;
	public int Part;

	public void setGems(int numPlayers)
	{
		if (numPlayers < 1)
			numPlayers = 2;

		// Scales with player count and card: 4 players with CardId 0 give 1 + floor(0.968+0.5) = 2
		// gems, and CardId 2 gives 1 + floor(2.904+0.5) = 4. Below one player the formula uses 2,
		// and the result is clamped to 1–25.
		Gems = 1 + Mathf.FloorToInt( numPlayers * (( 0.29f - 0.012f * numPlayers ) * ( CardId + 1 ) ) + 0.5f );
		Gems = Mathf.Clamp(Gems, 1, 25);
	}
}
