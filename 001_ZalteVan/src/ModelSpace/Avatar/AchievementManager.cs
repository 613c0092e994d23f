/*
 * Holds a private list of achievements, created empty with the manager.
 */
using System.Collections.Generic;

namespace ZalteVan.ModelSpace.Avatar
{
    public class AchievementManager
    {
        List<Achievement> AchievementList = new List<Achievement>();
    }
}
