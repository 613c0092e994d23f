/*
 * Keeps the axis-aligned bounding box of every point passed to Consider, widening a bound only
 * when a point falls outside it.
 */
namespace ZalteVan.DORVADEX.Euclid {
   public class GrowingRectOnHexGrid {
      public float? MinX { get; private set; }
      public float? MaxX { get; private set; }
      public float? MinY { get; private set; }
      public float? MaxY { get; private set; }

      public void Consider(float x, float y) {
         // A null bound means no point has been seen yet, so the first call sets all four bounds
         // to that point.
         if (MinX == null || x < (float)MinX) {
            MinX = x;
         }

         if (MinY == null || y < (float)MinY) {
            MinY = y;
         }

         if (MaxX == null || x > (float)MaxX) {
            MaxX = x;
         }

         if (MaxY == null || y > (float)MaxY) {
            MaxY = y;
         }
      }
   }
}
