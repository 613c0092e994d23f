using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardNearestEnemyIfSeeNoEnemies_Script : MoveTowardNearestEnemy_Script
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
             
            // Exit the method immediately if this piece can see enemies.
            if (ScriptBase.CanSeeEnemies(piece))
            {
                return;
            }

            // Run the logic of the parent class.
            base.Execute(piece, ref isDone, ref happyHere);

        }

        public override bool IsMove()
        {
            return true; 
        }
    }
}
