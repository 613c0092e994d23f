namespace ZalteVan.ModelSpace.Map.Coordinates
{
    /// <summary>
    /// These arrays describe the changes in the axial coordinates dx and dy when going in a given direction,
    /// when based on direcflat axial coordinates
    /// </summary>
    public static class DHexDir
    {
        // axial direction changes for pointyTop axial coordinates
        public static int[] dx = { -1, -1,  0,  +1, +1, 0 };
        public static int[] dy = { -1,  0, +1,   +1,  0, -1 };
    }
}
