/*
 * Keeps a persisted count of how often each adventure has been used and hands out the five
 * least-used ones. The counts live in a static dictionary that is loaded from PlayerPrefs when
 * myVersion is null, or rebuilt with every count at zero when nothing is stored or the stored
 * version is older than CURRENT_VERSION. useAdventure bumps a count, and commit then rebases all
 * counts so the smallest is zero before writing them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniExtensions;
using UnityEngine;

public class AdventureGenerator
{
	static int? myVersion;
	static Dictionary<Model.Adventures, int> myPotentialAdventures;

	static private string KEY_VERSION = "VERSION";
	static private string KEY_ADVENTURES = "ADVENTURES";
	static private string KEY_USES = "USES";
	static private int CURRENT_VERSION = 116;

	/// <summary>
	/// Walks the use counts upward from the lowest, shuffling each tier of equal counts, until five
	/// are taken; e.g. three adventures at 0 and seven at 1 yield all three plus two random ones at
	/// 1. The log line expects at least five entries, and initialize provides ten.
	/// </summary>
	public static Model.Adventures[] adventures()
	{
		if (myVersion == null)
			load();

		List<Model.Adventures> stack = new List<Model.Adventures>();

		int min = myPotentialAdventures.Values.Min();
		int max = myPotentialAdventures.Values.Max();

		for (int uses = min; uses <= max && stack.Count < 5; uses++)
		{
			var currAdventures = myPotentialAdventures.Where(pa => pa.Value == uses).ToList();
			currAdventures.Shuffle();

			for (int i = 0; i < currAdventures.Count && stack.Count < 5; i++)
			{
				stack.Add(currAdventures[i].Key);
			}
		}

		Debug.Log("Story = " + stack[0] + ", " + stack[1] + ", " + stack[2] + ", " + stack[3] + ", " + stack[4]);
		return stack.ToArray();
	}

	/// <summary>
	/// The adventure must already be a key; the dictionary indexer throws for an unknown one.
	/// </summary>
	public static void useAdventure(Model.Adventures adventure)
	{
		Debug.Log("ADVENTURE GEN - useAdventure( " + adventure + " ).");
		myPotentialAdventures[adventure]++;
		commit();
	}

	private static void load()
	{
		Debug.Log("ADVENTURE GEN - load().");
		if (!PlayerPrefs.HasKey(KEY_VERSION))
		{
			initialize();
			return;
		}

		myVersion = PlayerPrefs.GetInt(KEY_VERSION);
		if ( myVersion != null && myVersion < CURRENT_VERSION)
		{
			// stored data is from an older version - reset.
			initialize();
			return;
		}

		// Keys and uses come back as two parallel int arrays written together by commit, so index
		// i of one matches index i of the other.
		Model.Adventures[] storedAdventures = PlayerPrefsX.GetIntArray(KEY_ADVENTURES).Cast<Model.Adventures>().ToArray();
		int[] storedAdventureUses = PlayerPrefsX.GetIntArray(KEY_USES);

		myPotentialAdventures = new Dictionary<Model.Adventures, int>();
		for (int i = 0; i < storedAdventures.Length; i++)
		{
			myPotentialAdventures.Add(storedAdventures[i], storedAdventureUses[i]);
		}

		
	}

	public static void resetAdventureGenerator()
	{
		initialize();
	}

	private static void initialize()
	{
		Debug.Log("ADVENTURE GEN - initialize().");
		myPotentialAdventures = new Dictionary<Model.Adventures, int>();

		myPotentialAdventures.Add(Model.Adventures.Banker, 0);
		myPotentialAdventures.Add(Model.Adventures.CashDispensingButton, 0);
		myPotentialAdventures.Add(Model.Adventures.Rumor, 0);
		myPotentialAdventures.Add(Model.Adventures.Sphinx, 0);
		myPotentialAdventures.Add(Model.Adventures.ThreeCardMonte, 0);
		myPotentialAdventures.Add(Model.Adventures.TwoGemsStayWithPrice, 0);
		myPotentialAdventures.Add(Model.Adventures.Mushroom, 0);
		myPotentialAdventures.Add(Model.Adventures.Poison, 0);
		myPotentialAdventures.Add(Model.Adventures.DealWithDevil, 0);
		myPotentialAdventures.Add(Model.Adventures.LittlePeople, 0);


		commit();
	}

	private static void commit()
	{
		Debug.Log("ADVENTURE GEN - commit().");
		// normalize before committing
		int min = myPotentialAdventures.Values.Min();
		foreach (Model.Adventures adver in myPotentialAdventures.Keys.ToArray())
		{
			myPotentialAdventures[adver] -= min;
		}

		Debug.Log("ADVENTURE GEN - min = " + min + ".");

		PlayerPrefs.SetInt(KEY_VERSION, CURRENT_VERSION);
		// Keys and Values of the same unchanged dictionary enumerate in matching order, which is
		// what lets load pair them back up by index.
		PlayerPrefsX.SetIntArray(KEY_ADVENTURES, myPotentialAdventures.Keys.Cast<int>().ToArray());
		PlayerPrefsX.SetIntArray(KEY_USES, myPotentialAdventures.Values.ToArray());

		PlayerPrefs.Save();
	}
}
