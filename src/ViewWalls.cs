/*
 * Shows a room tile's walls and picks a ceiling sprite and rotation from which ceiling sides are
 * missing. setWalls toggles each of the four Sides, then builds a four-bit mask of open sides.
 * Each mask maps to a sprite set (one open side, two adjacent, two opposite, three, or four) and a
 * rotation in 90-degree steps. anyOf then picks a random variant from that set.
 */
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
   /// walls and ceilings are indexed by side 0 to 3. Bit k of openSides is set when ceiling k is
   /// missing, so the open-side pattern picks a ceiling sprite and a rotation of 90 degrees per step.
   /// </summary>
   public void setWalls(bool[] walls, bool[] ceilings)
   {
      int openSides = 0;

      for(int k=0; k<4; k++)
      {
         // walls and Sides need at least four entries; a true entry shows that side's wall.
         Sides[k].gameObject.SetActive(walls[k]);

         if(ceilings!=null)
            openSides |= (ceilings[k]?0:1)<<k;
      }
      // Without ceiling data only the walls change; Top keeps its current sprite and rotation.
      if(ceilings==null) return;

      // openSides 0, with all ceilings present, keeps this default sprite.
      Sprite top = Open0[0];
      float angle = 0;

      if(openSides==1)
      {
         top   = anyOf(Open0);
         angle = 0;
      }  
      else if(openSides==2)
      {
         top   = anyOf(Open0);
         angle = 90;
      }  
      else if(openSides==4)
      {
         top   = anyOf(Open0);
         angle = 180;
      }  
      else if(openSides==8)
      {
         top   = anyOf(Open0);
         angle = 270;
      }
      else if(openSides==3)
      {
         top   = anyOf(Open01);
         angle = 0;
      }  
      else if(openSides==6)
      {
         top   = anyOf(Open01);
         angle = 90;
      }  
      else if(openSides==12)
      {
         top   = anyOf(Open01);
         angle = 180;
      }  
      else if(openSides==9)
      {
         top   = anyOf(Open01);
         angle = 270;
      }  
      else if(openSides==5)
      {
         top   = anyOf(Open02);
         angle = 0;
      }  
      else if(openSides==10)
      {
         top   = anyOf(Open02);
         angle = 90;
      }  
      else if(openSides==7)
      {
         top   = anyOf(Open012);
         angle = 0;
      }  
      else if(openSides==14)
      {
         top   = anyOf(Open012);
         angle = 90;
      }  
      else if(openSides==13)
      {
         top   = anyOf(Open012);
         angle = 180;
      }  
      else if(openSides==11)
      {
         top   = anyOf(Open012);
         angle = 270;
      }
      else if(openSides==15)
      {
         top = anyOf(Open0123);
         angle = 0;
      }

      Top.sprite                 = top;
      Top.transform.localRotation = Quaternion.Euler(0, 0, angle);
   }



   Sprite anyOf(Sprite[] list)
   {
      // The int overload of Random.Range excludes its upper bound, so any index of a non-empty
      // list can be picked.
      return list[Random.Range(0, list.Length)];
   }
}
