using ZalteVan.ViewSpace.Billboards;

namespace ZalteVan.DORVADEX.Buttons
{
    /// <summary>
    /// What a button hands to its press handlers: network tokens, or the thing the editor places.
    /// </summary>
    public class ButtonPressData
    {
        public string[] Tokens;
        public string TypeOfPieceToCreate;
        public BillboardManager BillBoardManagerToPlace;
        public string SceneryToPlace;
    }
}
