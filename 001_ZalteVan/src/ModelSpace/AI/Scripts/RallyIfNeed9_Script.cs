/*
 * Reuses the base rally script with RallyThreshold set to 9.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
   {

   public class RallyIfNeed9_Script : RallyIfNeed10_Script
      {

      // constructor
      public RallyIfNeed9_Script()
         {
         // Rally thresholding variables
         RallyThreshold = 9;
         }

      }

   }
