/*
 * Pairs a flavor model with its piece description so both travel as one object; the constructor
 * only stores the two given references.
 */
namespace ZalteVan.ModelSpace.Pieces
{
  public class FlavorModelAndDescription
  {
    public FlavorModel FlavorModel;
    public FlavorPieceDescription FlavorPieceDescription;

    public FlavorModelAndDescription(FlavorModel flavorModel, FlavorPieceDescription flavorPieceDescription)
    {
      this.FlavorModel = flavorModel;
      this.FlavorPieceDescription = flavorPieceDescription;
    }
  }
}
