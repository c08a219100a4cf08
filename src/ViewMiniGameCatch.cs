/*
 * Runs a catching mini-game on a canvas. startGame copies a list of timed falling gems, coins and
 * webs, and spawns a clone under FallingArea for each. Every frame, Update counts down each item's
 * delay, moves it, tests it against the catcher, and moves the catcher toward a goal x. Touch
 * input sets that goal for humans, and updateAIPosition sets it for AI players. The game ends when
 * a web is hit or every item is gone. Catches are added to the Player found from the parent
 * ViewPlayer, and ending clears that player's QInMinigame flag.
 */
using UnityEngine;
using System.Collections.Generic;
using TouchScript.Gestures;

public class ViewMiniGameCatch : MonoBehaviour
{
    public GameObject FallingArea;
    public GameObject GemPrefab;
    public GameObject CoinPrefab;
    public GameObject WebPrefab;
    public float HandSpeed = 768f;
    public GameObject Catcher;
    public GameObject Instructions;

    private MetaGesture myPan;
    private Vector3 myCatcherGoalPosition;
    private Player myPlayer;

    /// <summary>
    /// Describes one falling item. Where is its local position, and a y below 0 marks it finished.
    /// When is the delay in seconds before it starts moving. YVel is its vertical speed in units
    /// per second.
    /// </summary>
    public class TossedObject
    {
        public enum Type { Gem, Coin, Web }
        public Type What;
        public Vector2 Where;
        public float When;
        public float YVel;
        public GameObject Clone;
        public Transform CloneTransform;
    }
    private List<TossedObject> myTossedObjects;
    /// <summary>
    /// Catcher position written by Update after the item loop, so hit tests use the position from
    /// the previous frame.
    /// </summary>
    private Vector2 myTransientCatcherPosition = new Vector2();

    void Awake()
    {
        myPan = GetComponent<MetaGesture>();
        // Begin and move both feed processTouch, so dragging keeps moving the goal.
        myPan.TouchBegan += (object sender, MetaGestureEventArgs e) => { processTouch(e.Touch.Position); };
        myPan.TouchMoved += (object sender, MetaGestureEventArgs e) => { processTouch(e.Touch.Position); };
        myPan.TouchEnded += (object sender, MetaGestureEventArgs e) => { processTouchEnd(); };
    }
    private void processTouch(Vector3 pos)
    {
        // Setting z to the canvas plane distance makes ScreenToWorldPoint land on the canvas
        // plane. The result is then turned into this object's local space, where the catcher goal
        // lives.
        pos.z += GetComponentInParent<Canvas>().planeDistance;
        pos = Camera.main.ScreenToWorldPoint(pos);
        myCatcherGoalPosition = transform.worldToLocalMatrix.MultiplyPoint(pos);
        Instructions.SetActive(false);
    }
    private void processTouchEnd()
    {
        Instructions.SetActive(true);
    }

    public void startGame(List<TossedObject> objs, int difficulty)
    {
        // Each descriptor is copied, so the per-frame changes to When and Where never touch the
        // caller's objects.
        myTossedObjects = new List<TossedObject>();
        foreach (TossedObject to in objs)
        {
            // clone
            TossedObject newTo = new TossedObject()
            {
                What = to.What,
                Where = new Vector2(to.Where.x, to.Where.y),
                When = to.When,
                YVel = to.YVel
            };
                
            // create clone based on what
            if (newTo.What == TossedObject.Type.Gem)
            {
                newTo.Clone = GameObject.Instantiate(GemPrefab);
            }
            else if (newTo.What == TossedObject.Type.Coin)
            {
                newTo.Clone = GameObject.Instantiate(CoinPrefab);
            }
            else if (newTo.What == TossedObject.Type.Web)
            {
                newTo.Clone = GameObject.Instantiate(WebPrefab);
            }
            newTo.Clone.transform.SetParent(FallingArea.transform);
            newTo.CloneTransform = newTo.Clone.GetComponent<RectTransform>();
            newTo.CloneTransform.localScale = Vector3.one;
            // The clone starts at the item's given local position.
            newTo.CloneTransform.localPosition = to.Where;
            newTo.CloneTransform.localRotation = Quaternion.identity;

            myTossedObjects.Add(newTo);
        }

        // Needs a ViewPlayer among the parents. Update returns early until this method has run,
        // because the list stays null until then.
        this.myPlayer = Logic.I.State.at(GetComponentInParent<ViewPlayer>().TablePosition);
    }

    void Update()
    {
        if (myTossedObjects == null)
            return;

        bool qAllFinished = false;
        for (int i = 0; i < myTossedObjects.Count; i++)
        {
            TossedObject to = myTossedObjects[i];
            // Skips finished items, which have y set to -1.
            if (to.Where.y < 0)
                continue;

            to.When -= Time.deltaTime;
            if (to.When <= 0)
            {
                // The item moves only after its delay has run out. A negative YVel lowers it. For
                // example, YVel -200 at 60 fps drops it about 3.3 units per frame.
                to.Where.y += Time.deltaTime * to.YVel;
                float xDiffMagnitude = Mathf.Abs(to.Where.x -
                                                 myTransientCatcherPosition.x);

                // check for hit with gem
                if (to.What == TossedObject.Type.Gem
                    && xDiffMagnitude <= 48f 
                    && to.Where.y <= 24f)
                {
                    this.myPlayer.CaughtGems++;
                    GameObject.DestroyImmediate(to.Clone);
                    to.Where.y = -1;
                }
                // check for hit with coin
                else if (to.What == TossedObject.Type.Coin
                    && xDiffMagnitude <= 48f 
                    && to.Where.y <= 24f)
                {
                    this.myPlayer.CaughtCoins++;
                    GameObject.DestroyImmediate(to.Clone);
                    to.Where.y = -1;
                }
                // check for hit with web
                else if (to.What == TossedObject.Type.Web
                    && xDiffMagnitude <= 32f
                    && to.Where.y <= 12f)
                {
                    // A web hit needs a tighter zone: within 32 units horizontally and at y 12 or
                    // lower. It ends the whole game this frame.
                    qAllFinished = true;
                }

                // destroy if out of bounds
                if (to.Where.y < 0)
                {
                    GameObject.DestroyImmediate(to.Clone);
                    to.Where.y = -1;
                }
                else
                {
                    to.CloneTransform.localPosition = to.Where;
                }
            }
        }

        // check for all falling objects removed
        if (qAllFinished == false)
        {
            // Ends the game once every item is marked finished, including the case of an empty
            // list.
            if (myTossedObjects.TrueForAll(to => to.Where.y < 0))
            {
                qAllFinished = true;
            }
        }

        // update AI
        if (myPlayer.QAI)
            updateAIPosition();

        // update catcher
        const float TILE = 48f;
        // The goal x is clamped to two tiles either side of centre, from -96 to 96.
        float clampX = Mathf.Clamp(myCatcherGoalPosition.x, -TILE * 2, TILE * 2);
        RectTransform rect = Catcher.GetComponent<RectTransform>();
        float diff = clampX - rect.localPosition.x;
        // Step size per frame. With HandSpeed 768 at 60 fps it is 12.8 units, multiplied by the AI
        // player's Attention when the player is AI.
        float amount = (Time.deltaTime * HandSpeed) * (myPlayer.QAI ? myPlayer.AI.Attention : 1f);
        if (Mathf.Abs(diff) < amount)
        {
            // A gap smaller than one step snaps the catcher to the goal. Otherwise it moves one
            // step toward the goal.
            myTransientCatcherPosition.Set(clampX, rect.localPosition.y);
        }
        else
        {
            myTransientCatcherPosition.Set(Mathf.Sign(diff) * amount + rect.localPosition.x, rect.localPosition.y);
        }
        rect.localPosition = myTransientCatcherPosition;

        // check for all finished
        if (qAllFinished)
        {
            // Remaining clones are destroyed after one second. Clearing the list stops Update
            // until the next startGame.
            myTossedObjects.ForEach(to => { if (to.Clone != null) GameObject.Destroy(to.Clone, 1f); });
            myTossedObjects = null;
            myPlayer.QInMinigame = false;
        }
    }

    /// <summary>
    /// Sets the goal from the first item in list order that is active and already falling, then
    /// stops looking. The catcher aims straight at gems and coins. For a web it aims 48 units to
    /// one side, for example a web at x -60 gives a goal of -12, and a web at 30 gives -18.
    /// </summary>
    private void updateAIPosition()
    {
        for (int i = 0; i < myTossedObjects.Count; i++)
        {
            TossedObject to = myTossedObjects[i];
            if (to.Where.y < 0)
                continue;
            else if (to.When <= 0)
            {
                if (to.What == TossedObject.Type.Web)
                {
                    if (to.Where.x <= 0)
                    {
                        myCatcherGoalPosition.x = to.Where.x + 48;
                    }
                    else
                    {
                        myCatcherGoalPosition.x = to.Where.x - 48;
                    }
                }
                else
                {
                    myCatcherGoalPosition.x = to.Where.x;
                }
                break;
            }
        }
    }
}
