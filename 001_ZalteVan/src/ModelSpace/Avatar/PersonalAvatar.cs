/*
 * Stores an avatar's name, fixed at construction, and a list of achievement types that starts
 * empty.
 */
using System;
using System.Collections.Generic;

namespace ZalteVan.ModelSpace.Avatar
{
    [Serializable]
    public class PersonalAvatar
    {
        public String Name { get; private set; }
        List<AchievementTypes> AchievementList = new List<AchievementTypes>();

        public PersonalAvatar(String name)
        {
            this.Name = name;
        }
    }
}
