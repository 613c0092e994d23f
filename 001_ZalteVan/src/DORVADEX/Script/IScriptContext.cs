using ZalteVan.ModelSpace.ContextSpace;
namespace ZalteVan.DORVADEX.Script
{
    /// <summary>
    /// Used to make a Context for SpawnActions from a script to the game
    /// </summary>
    public interface IScriptContext
    {
        /// <summary>
        /// Returns null if there are no problems, the error if there is one.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        string RunScript(Context context);
    }
}
