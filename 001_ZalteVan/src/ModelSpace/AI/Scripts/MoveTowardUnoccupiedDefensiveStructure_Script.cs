/*
 * An AI move script: a piece first tries to enter a structure where it stands and stops if that
 * finishes the script. Otherwise it takes the defensive structure hexes that hold no other piece
 * and are not on its avoid list, picks the one closest to it, and moves toward it.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
	public class MoveTowardUnoccupiedDefensiveStructure_Script : ScriptBase
	{
		public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
		{
			var enterStructureHere_Script = new EnterStructureHere_Script();
			enterStructureHere_Script.Execute(piece, ref isDone, ref  happyHere);
			if (isDone)
			{

				return;
			}
			else
			{
				IEnumerable<MapCoord> avoidList = GetAbsoluteAvoidList(piece);
				IEnumerable<MapCoord> defensiveStructureList = GetDefensiveStructureList(Context.HexMap);

				// those defensive structures with pieces in them - this piece
				IEnumerable<MapCoord> pieceList = GetPieceCoordListExcept(Context.PieceManager, piece);

				// go defensive structures without piece in them
				IEnumerable<MapCoord> unoccupiedDefensiveStructures = defensiveStructureList.Except(pieceList).Except(avoidList);

				// Closest-coordinate selection feeds MoveTowardBest, which may set isDone.
				FindClosestCoordToPiece(unoccupiedDefensiveStructures, piece);

				MoveTowardBest(piece, ref isDone);

			}
		}

		public override bool IsMove()
		{
			return true;
		}
	}
}
