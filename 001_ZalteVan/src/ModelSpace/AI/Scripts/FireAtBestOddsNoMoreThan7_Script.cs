namespace ZalteVan.ModelSpace.AI.Scripts
   {

   // Fire At Best Odds No More Than 7 Scrip
   public class FireAtBestOddsNoMoreThan7_Script : FireAtBestOddsNoMoreThan10_Script
      {
      // constructor
      public FireAtBestOddsNoMoreThan7_Script()
         {
         ToHitRollThreshold = 7;
         }

      }

   }
