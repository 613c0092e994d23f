/*
 * One entry in the camera fly queue, holding either a coordinate to fly to or a timed pause. Each
 * constructor sets only its own fields and leaves the others null or default, and the consumer
 * checks MapCoord before Delay.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ViewSpace.Cameras
{
    public class CoordOrDelay
    {
        public enum Type { Blocking, NonBlocking }
        public readonly MapCoord? MapCoord;
        public readonly bool CancelIfCoordInFrustum;
        public readonly TimeSpan? Delay;
        public readonly Type DelayType;
        /// <summary>
        /// A pause with this field set is dropped when the coordinate is not inside the view
        /// frustum at the moment it is dequeued.
        /// </summary>
        public readonly MapCoord? CancelCoord;

        public CoordOrDelay(MapCoord mapCoord, bool cancelIfCoordInFrustum)
        {
            MapCoord = mapCoord;
            CancelIfCoordInFrustum = cancelIfCoordInFrustum;
        }

        public CoordOrDelay(TimeSpan? delay, Type delayType)
        {
            Delay = delay;
            DelayType = delayType;
        }
        public CoordOrDelay(TimeSpan? delay, Type delayType,MapCoord cancelCoord)
        {
            Delay = delay;
            DelayType = delayType;
            CancelCoord = cancelCoord;
        }
    }
}
