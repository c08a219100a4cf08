using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Moves gems, coins and loot between the rooms and the seats. Do changes the model at once, so a
/// replay gets the same hands and chests; Act flies the objects over Duration and then updates the
/// seats' figures and the rooms' labels. Callers queue their own delay after it.
/// </summary>
public class DungeonPlayerTransfer : ControlEvent {
    public enum Kind { GEMS, FREE_GEMS, COINS, REMIT }

    public class Move {
        public Kind What;
        public int Count;
        public Grid Where;
        public int TablePos;
    }

    public float Duration;
    /// <summary>
    /// Shift the start of every flight, so two transfers from one room don't overlap.
    /// </summary>
    public float OffsetX, OffsetY;
    public List<Move> Moves = new List<Move>();

    /// <summary>
    /// Gems taken from hand, by seat; one payee location per gem, where it flies. With
    /// QSpiderPayee they fly to the spider.
    /// </summary>
    public Dictionary<int, int> PayeeShare = new Dictionary<int, int>();
    public List<Grid> PayeeLocations;
    public bool QSpiderPayee;

    /// <summary>
    /// Leavers' shares: one location per gem or loot, taken in order, each seat its share.
    /// </summary>
    public List<Grid> GemLocations;
    public Dictionary<int, int> GemShare = new Dictionary<int, int>();
    public List<Grid> LootLocations;
    public Dictionary<int, int> LootShare = new Dictionary<int, int>();

    /// <summary>
    /// Gems to each seat's hand, out of the room as far as it holds them.
    /// </summary>
    public void quickGems(int count, Grid where, params int[] tablePos) {
        queue(Kind.GEMS, count, where, tablePos);
    }

    /// <summary>
    /// Gems to each seat's hand that the room doesn't hold.
    /// </summary>
    public void quickFreeGems(int count, Grid where, params int[] tablePos) {
        queue(Kind.FREE_GEMS, count, where, tablePos);
    }

    /// <summary>
    /// Room coins to each seat's chest.
    /// </summary>
    public void quickCoins(int count, Grid where, params int[] tablePos) {
        queue(Kind.COINS, count, where, tablePos);
    }

    /// <summary>
    /// Gems from each seat's hand, paid to the room, as far as the hand holds them.
    /// </summary>
    public void quickRemit(int count, Grid where, params int[] tablePos) {
        queue(Kind.REMIT, count, where, tablePos);
    }

    void queue(Kind what, int count, Grid where, int[] tablePos) {
        foreach (int tp in tablePos) {
            Moves.Add(new Move { What = what, Count = count, Where = where, TablePos = tp });
        }
    }

    public bool qWork() {
        return Moves.Count > 0 || PayeeShare.Count > 0 || GemShare.Count > 0 || LootShare.Count > 0;
    }

    public override void Do(Control c) {
        Model m = Logic.I.State;
        ModelDungeon d = m.Dungeon;

        foreach (var mv in Moves) {
            Player p = m.at(mv.TablePos);
            if (mv.What == Kind.GEMS) {
                p.InHand += mv.Count;
                ModelRoom r = d.roomAt(mv.Where);
                r.Gems -= Mathf.Min(r.Gems, mv.Count);
            } else if (mv.What == Kind.FREE_GEMS) {
                p.InHand += mv.Count;
            } else if (mv.What == Kind.COINS) {
                p.InChest += mv.Count;
                d.roomAt(mv.Where).Coins -= mv.Count;
            } else {
                // A remit takes no more than the hand holds; Act flies what was taken.
                mv.Count = Mathf.Min(mv.Count, p.InHand);
                p.InHand -= mv.Count;
            }
        }

        foreach (var ps in PayeeShare) {
            m.at(ps.Key).InHand -= ps.Value;
        }

        int next = 0;
        foreach (var gs in GemShare) {
            for (int i = 0; i < gs.Value; i++) {
                d.roomAt(GemLocations[next++]).Gems--;
            }
            m.at(gs.Key).InHand += gs.Value;
        }

        next = 0;
        foreach (var ls in LootShare) {
            for (int i = 0; i < ls.Value; i++) {
                ModelRoom r = d.roomAt(LootLocations[next++]);
                m.at(ls.Key).InChest += r.Value;
                r.Value = 0;
                m.SoldLoot++;
            }
        }
    }

    public override float Act(bool qUndo = false) {
        if (qUndo) { return 0; }

        View v = Logic.I.GameView;
        ViewDungeon vd = v.Dungeon;
        Vector3 offset = new Vector3(OffsetX, OffsetY, 0);
        var seats = new HashSet<int>();
        var rooms = new List<Grid>();

        foreach (var mv in Moves) {
            ViewPlayer pa = v.at(mv.TablePos);
            for (int i = 0; i < mv.Count; i++) {
                if (mv.What == Kind.COINS) {
                    GameObject coin = vd.getCoin(mv.Where);
                    fly(coin, View.roomPosition(mv.Where) + offset, pa.ChestIcon.transform.position, () => Object.Destroy(coin));
                } else if (mv.What == Kind.REMIT) {
                    flyGem(vd, mv.Where, pa.HandIcon.transform.position, View.roomPosition(mv.Where) + offset);
                } else {
                    flyGem(vd, mv.Where, View.roomPosition(mv.Where) + offset, pa.HandIcon.transform.position);
                }
            }
            seats.Add(mv.TablePos);
            rooms.Add(mv.Where);
        }

        int next = 0;
        foreach (var ps in PayeeShare) {
            ViewPlayer pa = v.at(ps.Key);
            for (int i = 0; i < ps.Value; i++) {
                Grid where = PayeeLocations[next++];
                Vector3 to = QSpiderPayee ? v.TheSpider.transform.position : View.roomPosition(where);
                flyGem(vd, where, pa.HandIcon.transform.position, to);
            }
            seats.Add(ps.Key);
        }

        next = 0;
        foreach (var gs in GemShare) {
            ViewPlayer pa = v.at(gs.Key);
            for (int i = 0; i < gs.Value; i++) {
                Grid where = GemLocations[next++];
                flyGem(vd, where, View.roomPosition(where) + offset, pa.HandIcon.transform.position);
                rooms.Add(where);
            }
            seats.Add(gs.Key);
        }

        next = 0;
        foreach (var ls in LootShare) {
            ViewPlayer pa = v.at(ls.Key);
            for (int i = 0; i < ls.Value; i++) {
                Grid where = LootLocations[next++];
                GameObject loot = vd.getLoot(where);
                fly(loot, loot.transform.position + offset, pa.ChestIcon.transform.position, () => loot.SetActive(false));
                rooms.Add(where);
            }
            seats.Add(ls.Key);
        }

        DOVirtual.DelayedCall(Duration, () => {
            Model m = Logic.I.State;
            foreach (int tp in seats) {
                v.at(tp).setInHand(m.at(tp).InHand);
                v.at(tp).setInChest(m.at(tp).InChest);
            }
            foreach (Grid g in rooms.Distinct()) {
                v.updateRoom(g);
            }
        });

        return 0;
    }

    /// <summary>
    /// A gem from the dungeon's pool flies and goes back to the pool when it lands.
    /// </summary>
    void flyGem(ViewDungeon vd, Grid where, Vector3 from, Vector3 to) {
        GameObject gem = vd.getGem(where, vd.GemGlow, 0);
        fly(gem, from, to, () => vd.DespawnGem(gem));
    }

    void fly(GameObject g, Vector3 from, Vector3 to, TweenCallback done) {
        g.transform.position = from;
        g.transform.DOMove(to, Duration).SetEase(Ease.InOutQuad).OnComplete(done);
    }
}
