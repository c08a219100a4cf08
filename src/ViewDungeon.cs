using flippant;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniExtensions;
using DG.Tweening;

/**
 * Builds and updates the visuals of the dungeon on the table.
 */
public class ViewDungeon : MonoBehaviour
{
    /// <summary>
    /// The ViewBatGenerator object which can generate the swarm of bats animation.
    /// </summary>
    [Header("Handles")]
    public ViewBatGenerator BatSwarm;

    /// <summary>
    /// Prefabs for the cube which hide the labels until they are revealed (because they enter the corridor or via a scrying card)
    /// </summary>
    [Header("Prefabs")]
    public GameObject RevealCube;

    /// <summary>
    /// The prefab which represents a single (1) gem spawning animation and hover on the table.
    /// </summary>
    public GameObject MasterGem;

    /// <summary>
    /// The master coin prefabs, one for each part of the dungeon.
    /// </summary>
    public GameObject[] MasterCoins;

    /// <summary>
    /// The prefab which represents the area for mining gems on the table.
    /// </summary>
    public GameObject GemRoomPrefab;

    /// <summary>
    /// The prefab which represents the area for gaining treasure on the table.
    /// </summary>
    public GameObject LootRoomPrefab;

    /// <summary>
    /// The prefab which represents the warning area on the table.
    /// </summary>
    public GameObject WarningRoomPrefab;

    /// <summary>
    /// The prefab which represents the danger area on the table.
    /// </summary>
    public GameObject DangerRoomPrefab;

    /// <summary>
    /// The prefabs which represent the adventure area on the table.
    /// </summary>
    public GameObject[] AdventureRoomPrefab;

    /// <summary>
    /// The prefab which represents a room being poisoned by spiders.
    /// </summary>
    public GameObject AdventurePoisonedSpider;

    /// <summary>
    /// The prefab which represents the wall set on the table.
    /// </summary>
    public GameObject WallsPrefab;

    /// <summary>
    /// Material for the gems.
    /// </summary>
    [Header("Gem Materials")]
    public Material GemNormal;

    /// <summary>
    /// Material for the gems shown in the UI.
    /// </summary>
    public Material GemUI;

    /// <summary>
    /// Material for the glowing gems.
    /// </summary>
    public Material GemGlow;

    /// <summary>
    /// Local store of the minimum x,y [z==0] of the rooms which have been exposed
    /// </summary>
    private Vector3 myMinBound = new Vector3(9999, 9999, 0);

    /// <summary>
    /// Local store of the maximum x,y [z==0] of the rooms which have been exposed
    /// </summary>
    private Vector3 myMaxBound = new Vector3(-9999, -9999, 0);

    /// <summary>
    /// A black Color used to cover over the RevealCube meshes.
    /// </summary>
    private Color mySolidBlack = new Color(0, 0, 0, 1);

    /// <summary>
    /// Local store for which rooms are visible
    /// </summary>
    private Dictionary<Grid, GameObject> myShownRooms = new Dictionary<Grid, GameObject>();

    /// <summary>
    /// Local store for which walls are visible
    /// </summary>
    private Dictionary<Grid, GameObject> myShownWalls = new Dictionary<Grid, GameObject>();
    /// <summary>
    /// Local store for which gems are visible
    /// </summary>
    private Dictionary<Grid, GameObject> myShownGems = new Dictionary<Grid, GameObject>();
    /// <summary>
    /// Local store for which coins are available
    /// </summary>
    private Dictionary<Grid, GameObject> myShownCoins = new Dictionary<Grid, GameObject>();

    /// <summary>
    /// The pool of gems available to be spawned. Recycled.
    /// </summary>
    private List<GameObject> MasterGemPool = new List<GameObject>();

    /// <summary>
    /// Expand the local pool by 'bySize' number of objects.
    /// </summary>
    /// <param name="bySize">Number of objects to add to the pool at once.</param>
    private void expandGemPool(int bySize = 25)
    {
        // Instantiates inactive gems up front so spawns during animations reuse objects instead of
        // creating them; 25 in Awake, 10 more whenever the pool runs dry.
        for (int i = 0; i < bySize; i++)
        {
            GameObject g = Instantiate(MasterGem);
            g.SetActive(false);
            MasterGemPool.Add(g);
        }
    }

    /// <summary>
    /// Takes a gem from the pool, growing it by 10 when empty, so this never fails for lack of
    /// objects. Callers must hand the gem back through DespawnGem or the pool keeps growing.
    /// </summary>
    public GameObject SpawnGem(Vector3 position, Quaternion rotation, Material mat, LayerMask layer)
    {
        if (MasterGemPool.Count == 0) expandGemPool(10);

        GameObject g = MasterGemPool.Pop<GameObject>();
        g.SetActive(true);
        g.transform.position = position;
        g.transform.rotation = rotation;

        // Gems are hard to see at 1 unit; the scale is tuned to appearance.
        g.transform.localScale = new Vector3(12.0f, 8.0f, 12.0f);
        // Setting .material gives the renderer its own material instance, so per-gem colour
        // changes do not leak to other gems.
        g.GetComponentInChildren<MeshRenderer>().material = mat;
        g.SetLayer((int)layer);

        return g;
    }

    /// <summary>
    /// Kills running tweens first so a tween cannot move or rescale the gem after it is pooled.
    /// Parent, layer and scale are reset so the next SpawnGem starts from a known state.
    /// </summary>
    public void DespawnGem(GameObject gem)
    {
        DOTween.Kill(gem.transform, false);
        gem.transform.SetParent(null);
        gem.SetLayer(LayerMask.NameToLayer("Default"));
        gem.transform.localScale = new Vector3(12.0f, 8.0f, 12.0f);
        gem.SetActive(false);
        MasterGemPool.Add(gem);
    }

    private void Awake()
    {
        expandGemPool(25);
    }

    /// <summary>
    /// Run the expand and translate the camera down the tube.
    /// </summary>
    public void swapEntrance()
    {
      // The camera is cleared and jumped only once the move finishes, so the rooms stay visible
      // while the camera travels. Example: 1.5 s to reach y = 12, then a jump to (6, -8, -50).
      Camera.main.transform.DOMoveY(12f, 1.5f).SetEase(Ease.InQuad).OnComplete(() => {
        cleanupDungeonView();
        Camera.main.transform.position = new Vector3(6, -8, -50);
      });
    }

    /// <summary>
    /// Show any visual and display configuration of the given room, if needed.
    /// </summary>
    /// <param name="room"></param>
    public void buildFromModel(ModelRoom room)
    {
        // Already shown: only update it.
        if (myShownRooms.Keys.Any(sr => sr.X == room.Pos.X && sr.Y == room.Pos.Y))
        {
            // An already shown room only gets its gem and coin counts and light level refreshed;
            // its prefabs, walls and bounds stay as they are.
            updateRoom(room, Logic.I.NumPlayers);
            return;
        }

        // Each grid cell is 6 units wide, so grid (2, 3) is drawn at (12, 18). The bounds below
        // add half a cell, 3 units, on each side.
        Vector3 pos = new Vector3(room.Pos.X * 6, room.Pos.Y * 6);

        // Draw the camera to show these rooms.
        if (pos.x - 3f < myMinBound.x) myMinBound.x = pos.x - 3f;
        if (pos.x + 3f > myMaxBound.x) myMaxBound.x = pos.x + 3f;

        if (pos.y - 3f < myMinBound.y) myMinBound.y = pos.y - 3f;
        if (pos.y + 3f > myMaxBound.y) myMaxBound.y = pos.y + 3f;

        // Set up and track gems and coins
        if (room.Gems > 0)
        {
            GameObject go = Instantiate(MasterGem, pos, Quaternion.Euler(-90, 0, 0));
            go.transform.SetParent(transform, true);
            go.GetComponent<ViewMasterGem>().setNumberGems(room.Gems);
            myShownGems.Add(room.Pos, go);
        }

        if (room.Coins > 0)
        {
            // Part is 1-based; part 1 uses MasterCoins[0]. A Part of 0 or above the array length
            // throws.
            GameObject go = Instantiate(MasterCoins[room.Part - 1], pos, Quaternion.identity);
            go.transform.SetParent(transform, true);
            go.GetComponent<ViewMasterCoin>().setNumberCoins(room.Coins);
            myShownCoins.Add(room.Pos, go);
        }

        // Create the visible room prefab.
        GameObject g = null;
        if (room.Type == ModelRoom.RoomType.GEM)
        {
            g = Instantiate(GemRoomPrefab, pos, Quaternion.identity);
        }
        else if (room.Type == ModelRoom.RoomType.LOOT)
        {
            g = Instantiate(LootRoomPrefab, pos, Quaternion.identity);
            g.GetComponent<ViewRoomLoot>().setLootValue(Mathf.FloorToInt(Logic.I.State.SoldLoot / 3), room.Value);
        }
        else if (room.Type == ModelRoom.RoomType.WARNING)
        {
            if (room.QDanger)
            {
                if (room.QPoisoned)
                {
                    g = Instantiate(AdventurePoisonedSpider, pos, Quaternion.identity);
                }
                else
                {
                    g = Instantiate(DangerRoomPrefab, pos, Quaternion.identity);
                }
            }
            else
            {
                g = Instantiate(WarningRoomPrefab, pos, Quaternion.identity);
            }
        }
        else if (room.Type == ModelRoom.RoomType.ADVENTURE)
        {
            // Adventure is an enum index into AdventureRoomPrefab, so the array order must match
            // the enum order.
            g = Instantiate(AdventureRoomPrefab[(int)room.Adventure], pos, Quaternion.identity);
        }

        // Any room type other than the four handled above leaves g null, and this line throws.
        g.transform.SetParent(transform, true);

        myShownRooms.Add(room.Pos, g);
        // Starting at 0 and then changing to 1 fades the room's light in from dark.
        g.GetComponent<ViewRoomLights>().setLightPercent(0);
        g.GetComponent<ViewRoomLights>().changeLightPercent(1);

        // Create the visible wall prefab
        GameObject g_walls = Instantiate(WallsPrefab, pos, Quaternion.identity);
        myShownWalls.Add(room.Pos, g_walls);
        g_walls.transform.SetParent(transform, true);

        bool[] qwall = { true, true, true, true };
        bool[] qgap = { true, true, true, true };

        // Walls where no previous room connects to this room
        qwall[0] = room.PrevRooms.All(mr => mr.Pos.X != room.Pos.X + 1);
        qwall[1] = room.PrevRooms.All(mr => mr.Pos.Y != room.Pos.Y + 1);
        qwall[2] = room.PrevRooms.All(mr => mr.Pos.X != room.Pos.X - 1);
        qwall[3] = room.PrevRooms.All(mr => mr.Pos.Y != room.Pos.Y - 1);

        // Also check if a room behind is hidden...
        if (!qwall[0]) qwall[0] = !myShownRooms.Keys.Any(k => (room.Pos.X + 1 == k.X && room.Pos.Y == k.Y));
        if (!qwall[1]) qwall[1] = !myShownRooms.Keys.Any(k => (room.Pos.X == k.X && room.Pos.Y + 1 == k.Y));
        if (!qwall[2]) qwall[2] = !myShownRooms.Keys.Any(k => (room.Pos.X - 1 == k.X && room.Pos.Y == k.Y));
        if (!qwall[3]) qwall[3] = !myShownRooms.Keys.Any(k => (room.Pos.X == k.X && room.Pos.Y - 1 == k.Y));

        // Gaps are closed where no previous or next room connects to this room
        qgap[0] = room.PrevRooms.All(mr => mr.Pos.X != room.Pos.X + 1) && room.NextRooms.All(mr => mr.Pos.X != room.Pos.X + 1);
        qgap[1] = room.PrevRooms.All(mr => mr.Pos.Y != room.Pos.Y + 1) && room.NextRooms.All(mr => mr.Pos.Y != room.Pos.Y + 1);
        qgap[2] = room.PrevRooms.All(mr => mr.Pos.X != room.Pos.X - 1) && room.NextRooms.All(mr => mr.Pos.X != room.Pos.X - 1);
        qgap[3] = room.PrevRooms.All(mr => mr.Pos.Y != room.Pos.Y - 1) && room.NextRooms.All(mr => mr.Pos.Y != room.Pos.Y - 1);

        // Column 0 always has its -X wall and gap open, so rooms there show no wall on that side.
        if (room.Pos.X == 0) { qwall[2] = qgap[2] = false; }

        // Assign to shader
        g_walls.GetComponent<ViewWalls>().setWalls(qwall, qgap);

        // Refresh the walls of the previous rooms based on their connections to the new room

        foreach (ModelRoom prevRoom in room.PrevRooms)
        {
            // Previous rooms that are not drawn yet are skipped. The new room was already added to
            // myShownRooms above, so their walls facing it can open now.
            if (!myShownWalls.ContainsKey(prevRoom.Pos)) continue;

            bool[] pwall = { true, true, true, true };

            // Walls where no previous or next room connects to this room
            pwall[0] = prevRoom.PrevRooms.All(mr => mr.Pos.X != prevRoom.Pos.X + 1) && prevRoom.NextRooms.All(mr => mr.Pos.X != prevRoom.Pos.X + 1);
            pwall[1] = prevRoom.PrevRooms.All(mr => mr.Pos.Y != prevRoom.Pos.Y + 1) && prevRoom.NextRooms.All(mr => mr.Pos.Y != prevRoom.Pos.Y + 1);
            pwall[2] = prevRoom.PrevRooms.All(mr => mr.Pos.X != prevRoom.Pos.X - 1) && prevRoom.NextRooms.All(mr => mr.Pos.X != prevRoom.Pos.X - 1);
            pwall[3] = prevRoom.PrevRooms.All(mr => mr.Pos.Y != prevRoom.Pos.Y - 1) && prevRoom.NextRooms.All(mr => mr.Pos.Y != prevRoom.Pos.Y - 1);

            // Also check if a room behind is hidden...
            if (!pwall[0]) pwall[0] = !myShownRooms.Keys.Any(k => (prevRoom.Pos.X + 1 == k.X && prevRoom.Pos.Y == k.Y));
            if (!pwall[1]) pwall[1] = !myShownRooms.Keys.Any(k => (prevRoom.Pos.X == k.X && prevRoom.Pos.Y + 1 == k.Y));
            if (!pwall[2]) pwall[2] = !myShownRooms.Keys.Any(k => (prevRoom.Pos.X - 1 == k.X && prevRoom.Pos.Y == k.Y));
            if (!pwall[3]) pwall[3] = !myShownRooms.Keys.Any(k => (prevRoom.Pos.X == k.X && prevRoom.Pos.Y - 1 == k.Y));

            // Passing null for gaps leaves each previous room's gap state unchanged.
            if (prevRoom.Pos.X == 0) { pwall[2] = false; }
            //Assign to shader
            myShownWalls[prevRoom.Pos].GetComponent<ViewWalls>().setWalls(pwall, null);
        }
        // Adjust camera to fit the bounds of the shown rooms.
        float posForX = ((myMinBound.x - myMaxBound.x) / Mathf.Tan(10f * Mathf.Deg2Rad)); // horizontal 
        float posForY = ((myMinBound.y - myMaxBound.y) / Mathf.Tan(6.7f * Mathf.Deg2Rad)); // vertical

        // The -1.5 x offset shifts the view off the bounds centre.
        Camera.main.transform.DOMove(new Vector3(0.5f * (myMinBound.x + myMaxBound.x) - 1.5f, 0.5f * (myMinBound.y + myMaxBound.y), Mathf.Min(posForX, posForY)), 1.5f).SetEase(Ease.InOutQuad);

        // Create cube for hidden room labels
        GameObject revealer = Instantiate(RevealCube, pos, Quaternion.identity);
        Material mat = revealer.transform.Find("Reveal Cube Mesh").GetComponent<MeshRenderer>().material;
        mat.color = mySolidBlack;
        // The black cube fades out over 1.5 s to reveal the labels, then destroys itself.
        mat.DOFade(0, 1.5f).SetEase(Ease.InSine).OnComplete(() => { Destroy(revealer); });

        // Bat swarm objects
        if (room.Depth % 5 == 4) {
            BatSwarm.swarm(room);
        }
    }

    /// <summary>
    /// Update displays for room; contains information about the number of gems and coins.
    /// </summary>
    /// <param name="room">The room to update the visible state of.</param>
    /// <param name="numPlayers">The number of players playing in the game [for choosing a new lighting number].</param>
    public void updateRoom(ModelRoom room, int numPlayers)
    {
        // Labels
        if (myShownGems.ContainsKey(room.Pos))
        {
            GameObject go = myShownGems[room.Pos];
            go.GetComponent<ViewMasterGem>().setNumberGems(room.Gems);
        }

        if (myShownCoins.ContainsKey(room.Pos))
        {
            GameObject go = myShownCoins[room.Pos];
            go.GetComponent<ViewMasterCoin>().setNumberCoins(room.Coins);
        }
        else if (room.Coins > 0)
        {
            // Coins can appear in a room after it is first drawn, so the label is created here
            // lazily, at the room's grid position × 6.
            GameObject go = Instantiate(MasterCoins[room.Part - 1], 6f * (Vector3.right * room.Pos.X + Vector3.up * room.Pos.Y), Quaternion.identity);
            go.transform.SetParent(transform, true);
            go.GetComponent<ViewMasterCoin>().setNumberCoins(room.Coins);
            myShownCoins.Add(room.Pos, go);
        }

        // Update the room itself
        if (myShownRooms.ContainsKey(room.Pos))
        {
            GameObject r = myShownRooms[room.Pos];

            if (room.Type == ModelRoom.RoomType.GEM)
            {
                // Light scales with remaining gems per player beyond the first. The Max keeps the
                // divisor at least 1 for one or two players. Example: 3 gems with 4 players gives
                // 1.0.
                r.GetComponent<ViewRoomLights>().changeLightPercent(room.Gems / (float)Mathf.Max(1, (numPlayers - 1)));
            }
            else if (room.Type == ModelRoom.RoomType.LOOT)
            {
                int roomvalue = room.Value;
                // Integer division: SoldLoot of 7 gives a master loot value of 2.
                int masterloot = Mathf.FloorToInt(Logic.I.State.SoldLoot / 3);
                r.GetComponent<ViewRoomLoot>().setLootValue(masterloot, roomvalue);
            }
        }
    }

    /// <summary>
    /// Spawns a gem at the location of pos. You have to do your own inventory work.
    /// </summary>
    public GameObject getGem(Grid pos, Material mat, LayerMask layer)
    {
        GameObject r;

        if (myShownGems.ContainsKey(pos))
        {
            GameObject b = myShownGems[pos];
            r = SpawnGem(b.transform.position, b.transform.rotation, mat, layer);
            r.SetActive(true); // SpawnGem activates also
        }
        else
        {
            Vector3 position = new Vector3(pos.X * 6, pos.Y * 6, 0);
            r = SpawnGem(position, Quaternion.identity, mat, layer);
            r.SetActive(true);
        }

        // The pooled copy has no label, so only the moving gem shows and the room's counter stays.
        r.GetComponent<ViewMasterGem>().removeLabel();        

        return r;
    }

    public GameObject getLoot(Grid pos)
    {
        // Throws if no room is shown at pos.
        GameObject r = myShownRooms[pos];
        ViewRoomLoot rl = r.GetComponent<ViewRoomLoot>();

        return rl.getDeparticledLoot();
    }

    public GameObject getCoin(Grid pos)
    {
        GameObject r;

        if (myShownCoins.ContainsKey(pos))
        {
            GameObject b = myShownCoins[pos];
            // A clone of the shown coin, which keeps its part's look. The original label stays in
            // the room.
            r = Instantiate(b, b.transform.position, b.transform.rotation);
        }
        else
        {
            // Without a shown coin, the fallback always uses the first part's coin prefab.
            r = Instantiate(MasterCoins[0], new Vector3(pos.X * 6, pos.Y * 6), Quaternion.identity);
            r.transform.SetParent(transform, true);
        }

        r.SetActive(true);
        r.GetComponent<ViewMasterCoin>().removeLabel();
        return r;
    }

    /// <summary>
    /// After the entrance is swapped over, all of the unexposed rooms are exposed silently
    /// </summary>
    public void revealRemainingRooms()
    {
        foreach (ModelRoom room in Logic.I.State.Dungeon.Rooms)
        {
            if (myShownRooms.Keys.Any(g => g == room.Pos)) continue;
            // Loot value is assigned before building, because buildFromModel reads room.Value for
            // the label.
            if (room.Type == ModelRoom.RoomType.LOOT) room.Value = Logic.I.currentLootValue();
            buildFromModel(room);

            // Reveals rooms in order and stops at the first unpoisoned danger room; rooms after it
            // stay hidden.
            if (room.Type == ModelRoom.RoomType.WARNING && room.QDanger && ! room.QPoisoned) break;
        }
    }

    /// <summary>
    /// Deletes all of the shown rooms and start over.
    /// </summary>
    public void cleanupDungeonView()
    {
        foreach (GameObject g in myShownRooms.Values) Destroy(g);
        foreach (GameObject g in myShownWalls.Values) Destroy(g);
        foreach (GameObject g in myShownGems.Values) Destroy(g);
        foreach (GameObject g in myShownCoins.Values) Destroy(g);

        // New dictionaries, so buildFromModel can reuse the same grid positions. Pooled gems are
        // not touched.
        myShownRooms = new Dictionary<Grid, GameObject>();
        myShownWalls = new Dictionary<Grid, GameObject>();
        myShownGems = new Dictionary<Grid, GameObject>();
        myShownCoins = new Dictionary<Grid, GameObject>();

        // Sentinel bounds: the first room built replaces both of them.
        myMinBound = new Vector3(9999, 9999, 0);
        myMaxBound = new Vector3(-9999, -9999, 0);
    }
}
