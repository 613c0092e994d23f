using System.Windows.Forms;
namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    /// <summary>
    /// Experience type, altered to match Demo Pack 2
    /// </summary>
    public enum PieceExperience
    {
        Green, Trained, Regular,
        Experienced, Veteran, Elite
    }
}
