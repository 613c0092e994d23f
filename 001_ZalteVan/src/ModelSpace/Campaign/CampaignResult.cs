/*
 * Records a campaign outcome as the players' scores plus a new PieceManager filled with the given
 * pieces, each added at its own MapPos.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Campaign
{
  [Serializable]
  public class CampaignResult
  {  
    public readonly PieceManager PieceList;
    public CohPlayerScores CohPlayerScores;

    public CampaignResult(CohPlayerScores cohPlayerScores, IEnumerable<Piece> pieces)
    {
      CohPlayerScores = cohPlayerScores;

      PieceList = new PieceManager();
      foreach(Piece p in pieces)
      {
        PieceList.AddPiece(p, p.MapPos);
      }
    }
  }
}
