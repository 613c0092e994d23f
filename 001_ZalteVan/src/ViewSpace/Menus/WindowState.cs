namespace ZalteVan.ViewSpace.Menus
{
    /// <summary>
    /// Contains the states that a window can be in
    /// </summary>
    public enum WindowState
    {
        Starting, Active, Ending,
        Inactive
    }
}
