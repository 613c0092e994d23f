namespace ZalteVan.ViewSpace.Menus
{
    /// <summary>
    /// Handlers return true if they handled the event. 
    /// they return false if the 
    /// event should propagate to their
    /// parent.
    /// </summary>
    public delegate bool MenuEventHandler(object sender, MenuEventArgs e);
}
