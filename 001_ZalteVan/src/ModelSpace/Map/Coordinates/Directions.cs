/*
 * Six hex directions, clockwise from n to nw with values 0 to 5; endOf is 6.
 */
namespace ZalteVan.ModelSpace.Map.Coordinates
{
    public enum Directions
    {
        n, ne, se, s, sw, nw, endOf
    };
}
