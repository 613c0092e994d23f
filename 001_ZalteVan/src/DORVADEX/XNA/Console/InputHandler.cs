namespace ZalteVan.DORVADEX.XNA.Console
{
    /// <summary>
    /// This is how the system receives input from you.
    /// 
    /// You must create a function that matches this signature and then
    /// set the system to use your function to receive the input.
    /// 
    /// </summary>
    public delegate void InputHandler( string str );
}
