namespace ZalteVan.DORVADEX.Script
{
    public interface IScriptType1
    {
        /// <summary>
        /// Returns null if there are no problems, the error if there is one.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        string RunScript(int value);
}
}
