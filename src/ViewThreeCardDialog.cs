/*
 * Runs a three-card shell-game dialog. initDialog sets the card faces, payouts and swap count for
 * a part; doTheMonte flips the cards face down and shuffles them with animated swaps; flipBack
 * turns them face up and then hides the dialog. myMap tracks which card object sits in each slot,
 * and value reads a slot's payout through it. initDialog must run before doTheMonte, because the
 * shuffle relies on myMap starting as the identity and on the cards starting at their recorded
 * positions.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using BUtility;

public class ViewThreeCardDialog : MonoBehaviour
{
   public Text    Title;
   public Text[]  CardText      = new Text[3];
   public Image[] CardGemImage  = new Image[3];
   public GameObject[] CardLabels   = new GameObject[3];
   public GameObject[] Cards        = new GameObject[3];
   public GameObject BestChoice;

   /// <summary>
   /// myMap[slot] is the index of the card object now in that slot; swaps change only this map,
   /// never the order of the card arrays.
   /// </summary>
   private int[] myMap              = new int[3];
   /// <summary>
   /// Payout of each card object, indexed by object rather than by slot.
   /// </summary>
   private int[] myCardValue        = new int[3];
   private Vector3[] myStartingLocations  = new Vector3[3];
   private int mySwaps;

   void Awake()
   {
      // Captures the layout positions once, so each new round can put the cards back after the
      // previous shuffle moved them.
      for(int k=0; k<3; k++)
         myStartingLocations[k] = Cards[k].transform.localPosition;
      // SetLoops(-1) repeats the pulse forever; the tween keeps running while BestChoice is hidden
      // and shown.
      BestChoice.GetComponent<RectTransform>().DOScale(1.15f, .5f).SetLoops(-1);
   }

   public void initDialog(int part)
   {
      AudioManager.sayCarnie(0);

      Title.text = "Keep your eye\non the prize!";

      // hide the labels and put the cards back in place...
      foreach(GameObject o in CardLabels)
         o.SetActive(false);
      for(int k=0; k<3; k++)
         Cards[k].transform.localPosition = myStartingLocations[k];

      CardText[0].text = "Win\n2   ";
      CardText[1].text = "Win\n1   ";
      CardText[2].text = "Lose\n0   ";
      // Parts 2 and 3 show a bigger loss, matching myCardValue below; any other part keeps the
      // part-1 faces.
      if(part==2)
         CardText[2].text = "Lose\n2   ";
      else if(part==3)
         CardText[2].text = "Lose\n4   ";

      BestChoice.SetActive(true);

      // Harder parts swap more often within the same three seconds, so part 3's twelve swaps take
      // 0.25 s each against 0.5 s for part 1's six.
      mySwaps          = 6;
      myCardValue[0]   = 2;
      myCardValue[1]   = 1;
      myCardValue[2]   = 0;
      if(part==2)
      {
         mySwaps          = 9;
         myCardValue[2]   = -2;
      }
      else if(part==3)
      {
         mySwaps          = 12;
         myCardValue[2]   = -4;
      }

      for(int k=0; k<3; k++)
         myMap[k] = k;
   }

   public void doTheMonte()
   {
      StartCoroutine(perform());
   }

   private IEnumerator perform()
   {
      yield return new WaitForSeconds(3.5f);

      BestChoice.SetActive(false);

      AudioManager.playCardFlip();
      // Tweens the x scale from 1 to -1; once it crosses zero the card is mirrored and its text
      // and gem are hidden, so the second half shows the card back.
      DOTween.To((v)=>{
         for(int k=0; k<3; k++)
         {
            Cards[k].transform.localScale = new Vector3(v, 1, 1);
            CardText[k].gameObject.SetActive(v>0);
            CardGemImage[k].gameObject.SetActive(v>0);
         }
         }, 1f, -1f, .5f).SetEase(Ease.InOutSine);
      yield return new WaitForSeconds(.6f);

      AudioManager.sayCarnie(1);

      // battle of the randos... 
      float delt = 3f/mySwaps;
      WaitForSeconds wait = new WaitForSeconds(delt);
      for(int k=0; k<mySwaps; k++)
      {
         int card = MathUtil.RandomRange(3);
         int dest = MathUtil.RandomRange(2);
         // Shifting dest up when it is at or past card maps the two-value pick onto the other
         // slots, e.g. card 1 with pick 1 gives dest 2.
         if(dest>=card)
            dest++;

         // THIS alters... and we have the vectors already...
         Transform apoint = Cards[myMap[card]].transform;
         Transform bpoint = Cards[myMap[dest]].transform;
         Vector3 va = apoint.localPosition;
         Vector3 vb = bpoint.localPosition;

         int tem = myMap[card];
         myMap[card] = myMap[dest];
         myMap[dest] = tem;

         // The cards follow the line between the slots plus a half-sine arc of 50 units, one above
         // and one below, so they pass each other; each tween ends 0.05 s before the next swap
         // starts.
         DOTween.To((v) =>
         {
            // Lerp
            apoint.localPosition = Vector2.Lerp(va, vb, v) + 50*Vector2.up*Mathf.Sin(Mathf.PI*v);
            bpoint.localPosition = Vector2.Lerp(vb, va, v) - 50*Vector2.up*Mathf.Sin(Mathf.PI*v);
         }, 0.0f, 1.0f, delt-0.05f).SetEase(Ease.InOutSine);
         yield return wait;
      }

      AudioManager.sayCarnie(2);
      Title.text = "To stay, pick a\ncard... any card.";
      foreach(GameObject o in CardLabels)
         o.SetActive(true);

      yield return null;
   }

   public void flipBack()
   {
      AudioManager.playCardFlip();

      // arguably, we should do this at the end
      BestChoice.SetActive(true);

      // Tweens from -1 to 4 over 2.5 s, i.e. 2 units per second, but clamps to 1, so the flip
      // takes the first second and the cards stay face up 1.5 s before the dialog deactivates.
      DOTween.To((v)=>{
         v = Mathf.Clamp(v, -1, 1);
         for(int k=0; k<3; k++)
         {
            Cards[k].transform.localScale = new Vector3(v, 1, 1);
            CardText[k].gameObject.SetActive(v>0);
            CardGemImage[k].gameObject.SetActive(v>0);
         }
         }, -1f, 4f, 2.5f).SetEase(Ease.Linear).OnComplete(() => {
               gameObject.SetActive(false);
      });
   }

   public int value(int card)
   {
      // card is a slot index, mapped to the card object placed there; e.g. in part 1, after slots
      // 0 and 2 are swapped, slot 0 returns 0.
      return myCardValue[myMap[card]];
   }
}
