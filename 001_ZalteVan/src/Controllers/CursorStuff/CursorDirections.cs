namespace ZalteVan.Controllers.CursorStuff
{
    // BE CAREFUL, THIS IS ORDERED TO MIMIC A WEIRD FB ARRANGEMENT
    public enum CursorDirections : int
    {
      n = 0,
      ne = 1,
      e = 2,
      se = 3,
      s = 4,
      sw = 5,
      w = 6,
      nw = 7,
    }
}
