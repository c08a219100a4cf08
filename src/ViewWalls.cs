using UnityEngine;

public class ViewWalls : MonoBehaviour
{
   [Header("UI Elements")]
   public SpriteRenderer Top;
   public SpriteRenderer[] Sides;

   [Header("Prefabs")]
   public Sprite[] Open0;
   public Sprite[] Open01;
   public Sprite[] Open02;
   public Sprite[] Open012;
   public Sprite[] Open0123;

   /// <summary>
   /// walls and ceilings are indexed by side 0 to 3. Bit k of aa is set when ceiling k is missing,
   /// so the open-side pattern picks a ceiling sprite and a rotation of 90 degrees per step.
   /// </summary>
   public void setWalls(bool[] walls, bool[] ceilings)
   {
      int aa = 0;

      for(int k=0; k<4; k++)
      {
         Sides[k].gameObject.SetActive(walls[k]);

         if(ceilings!=null)
            aa |= (ceilings[k]?0:1)<<k;
      }
      // With no ceiling data only the side walls are updated and the top is left as it was.
      if(ceilings==null) return;

      // aa 0, with all ceilings present, keeps this default sprite.
      Sprite top = Open0[0];
      float rt = 0;

      if(aa==1)
      {
         top   = of(Open0);
         rt    = 0;
      }  
      else if(aa==2)
      {
         top   = of(Open0);
         rt    = 90;
      }  
      else if(aa==4)
      {
         top   = of(Open0);
         rt    = 180;
      }  
      else if(aa==8)
      {
         top   = of(Open0);
         rt    = 270;
      }
      else if(aa==3)
      {
         top   = of(Open01);
         rt    = 0;
      }  
      else if(aa==6)
      {
         top   = of(Open01);
         rt    = 90;
      }  
      else if(aa==12)
      {
         top   = of(Open01);
         rt    = 180;
      }  
      else if(aa==9)
      {
         top   = of(Open01);
         rt    = 270;
      }  
      else if(aa==5)
      {
         // Opposite sides open: rotating by 90 covers both patterns 5 and 10.
         top   = of(Open02);
         rt    = 0;
      }  
      else if(aa==10)
      {
         top   = of(Open02);
         rt    = 90;
      }  
      else if(aa==7)
      {
         top   = of(Open012);
         rt    = 0;
      }  
      else if(aa==14)
      {
         top   = of(Open012);
         rt    = 90;
      }  
      else if(aa==13)
      {
         top   = of(Open012);
         rt    = 180;
      }  
      else if(aa==11)
      {
         top   = of(Open012);
         rt    = 270;
      }
      else if(aa==15)
      {
         top = of(Open0123);
         rt    = 0;
      }

      Top.sprite                 = top;
      Top.transform.localRotation = Quaternion.Euler(0, 0, rt);
   }



   /// <summary>
   /// Picks a random variant; the array must not be empty.
   /// </summary>
   Sprite of(Sprite[] list)
   {
      return list[Random.Range(0, list.Length)];
   }
}
