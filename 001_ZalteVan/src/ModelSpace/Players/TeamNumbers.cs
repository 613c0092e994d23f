namespace ZalteVan.ModelSpace.Players
{
    /// <summary>
    /// Used in diagram gizmo to list teams this way.
    /// </summary>
    public enum TeamNumbers
    {
        One,
        Two
    }
}
