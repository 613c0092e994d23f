/*
 * Holds candidate routes and lets a caller cycle through the routes that end at a given hex.
 * GetSelectedRouteTo filters routes by end point and records their count. It restarts the selected
 * index at zero when the index is out of range, then returns the route at that index, or null when
 * no route ends there. NextRoute gets that count first, then advances the shared index and wraps
 * it to zero.
 */
using ZalteVan.ModelSpace.Map.Coordinates;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    public class RouteList
    {
        readonly List<Route> List = new List<Route>();
        MapCoord? LastPathDestinationCalculated;
        Route ShortestRoute;
        int TotalRouteCountToDestination;
        int SelectedRouteIndex;
        /// <summary>
        /// Copies the route references into a new list; the selection index, count and stored route
        /// start at their defaults.
        /// </summary>
        public RouteList(RouteList toCopy)
        {
            foreach (Route aRoute in toCopy.List)
                List.Add(aRoute);
        }
        public RouteList()
        {
        }
        public void Add(Route route)
        {
            List.Add(route);
        }
        /// <summary>
        /// Empties the list and resets the index; the stored count and shortest route are left as
        /// they were.
        /// </summary>
        public void Clear()
        {
            List.Clear();
            SelectedRouteIndex = 0;
        }
        /// <summary>
        /// Counting first may reset an out-of-range index before the step. With three routes, an
        /// index of 2 becomes 0; with no routes, the index stays 0.
        /// </summary>
        public void NextRoute(MapCoord dest)
        {
            int count = GetNumberOfRoutesToDestination(dest);
            // next route.  
            SelectedRouteIndex++;
            if (SelectedRouteIndex >= count)
                SelectedRouteIndex = 0;
        }
        public Route GetSelectedRouteTo(MapCoord dest)
        {
            if (LastPathDestinationCalculated.HasValue && LastPathDestinationCalculated.Value == dest)
            {
                return ShortestRoute;
            }
            IEnumerable<Route> shortestRoutes = List.Where(r => r.EndPoint == dest);
            TotalRouteCountToDestination = shortestRoutes.Count();
            // The index is shared by all destinations, so after being advanced for one destination
            // it can exceed another's count; it then restarts at 0.
            if (SelectedRouteIndex >= shortestRoutes.Count())
                SelectedRouteIndex = 0;
            if (shortestRoutes.Count() == 0)
            {
                ShortestRoute = null;
                return null;
            }
            ShortestRoute = shortestRoutes.ToList<Route>()[SelectedRouteIndex];
            return ShortestRoute;
        }
        /// <summary>
        /// Falls through to GetSelectedRouteTo, which refreshes TotalRouteCountToDestination as a
        /// side effect, and returns that count.
        /// </summary>
        public int GetNumberOfRoutesToDestination(MapCoord dest)
        {
            if (LastPathDestinationCalculated.HasValue && LastPathDestinationCalculated.Value == dest)
            {
                return TotalRouteCountToDestination;
            }
            GetSelectedRouteTo(dest);
            return TotalRouteCountToDestination;
        }
        public IEnumerator<Route> GetEnumerator()
        {
            return List.GetEnumerator();
        }
        public IEnumerable<Route> GetEnumerable()
        {
            return List;
        }
    }
}
