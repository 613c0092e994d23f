using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
   {

   public class SupportMovedGunIfNotDamaged_Script : SupportMovedGun_Script
      {

      // execute
      /// <summary>
      /// Execute 
      /// </summary>
      public override void Execute( Piece piece , ref bool isDone , ref bool happyHere )
         {
         // If damaged this one is not a candidate
         if ( piece.Hp() < piece.MaxHp() )
            {
            return;
            }

         base.Execute( piece , ref isDone , ref happyHere );
         }

      }

   }
