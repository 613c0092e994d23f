/*
 * Anything that stores a game option as a single read-write string.
 */
namespace ZalteVan.ModelSpace.GameOptions
{
    public interface IOptionStringStorageSpot
    {
        string OptionString { get; set; }
    }
}
