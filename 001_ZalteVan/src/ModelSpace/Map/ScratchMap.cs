/*
 * Keeps one byte per map coordinate as working space. Entries are indexed through the map's
 * coordinate-to-index mapping, and the table is sized once from the map's coordinate count.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Map
{
    //  use as a scratch sheet
    public class ScratchMap
    {

        readonly byte[] ScratchTable;
        readonly int ScratchTableSize;

        readonly IHexMap Map;
        public ScratchMap(IHexMap _map)
        {
            Map = _map;
            ScratchTableSize = Map.GetNumberCoords();
            ScratchTable = new byte[ScratchTableSize];
        }
        
        public void Set(MapCoord coord, byte value)
        {
            int index = Map.GetIndexForCoord(coord);
            // An index outside the table is ignored by Set and read as 0 by Get, so an
            // out-of-range coordinate never reaches the array.
            if ((index >=0) && (index < ScratchTableSize))
            {
                
                ScratchTable[index] = value;
            }
        }

        public byte Get(MapCoord coord)
        {
            int index = Map.GetIndexForCoord(coord);
            if ((index >=0) && (index < ScratchTableSize))
                return ScratchTable[index];
            return 0;
        }

        public void Clear()
        {
            // Resets every entry to 0 so the same table can be reused.
            Array.Clear(ScratchTable, 0, ScratchTable.Length);
        }

    }
        
}
