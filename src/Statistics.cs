using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Figures counted over every game played on this table, kept in PlayerPrefs. Only EndGame saves
/// them, so a game left early counts nothing.
/// </summary>
public class Statistics {
    static private string KEY_STATS = "STATISTICS";
    static private Statistics myLoaded;

    public int MinDepth;
    public int MaxDepth;
    public int SpiderLairsDiscovered;
    public int SpiderStolen;
    public int GemsLooted;
    public int SpiderLairReports;
    public int LavaLakesCrossed;
    public int SpidersKilled;
    public int BankersProfit;
    public int DealsMade;
    public int SunPeople;
    public int MoonPeople;
    public int MushroomsEaten;
    public int LittlePeopleHelped;
    public int CarnieTake;
    public int PeopleWhoLeftAlone;
    public int MonkeyLoot;

    /// <summary>
    /// The stored figures, or fresh ones when none are stored.
    /// </summary>
    public static Statistics load() {
        myLoaded = PlayerPrefs.HasKey(KEY_STATS)
            ? JsonConvert.DeserializeObject<Statistics>(PlayerPrefs.GetString(KEY_STATS))
            : new Statistics();
        return myLoaded;
    }

    /// <summary>
    /// Forgets the stored figures, and clears the ones last loaded so a shown screen reads zero.
    /// </summary>
    public static void reset() {
        PlayerPrefs.DeleteKey(KEY_STATS);
        PlayerPrefs.Save();
        if (myLoaded != null) {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(new Statistics()), myLoaded);
        }
    }

    public void save() {
        PlayerPrefs.SetString(KEY_STATS, JsonConvert.SerializeObject(this));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// One line per figure, "Name: value"; a null separator means a new line.
    /// </summary>
    public string toText(string separator) {
        return string.Join(separator ?? "\n", GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
            .Select(f => f.Name + ": " + f.GetValue(this)));
    }
}
