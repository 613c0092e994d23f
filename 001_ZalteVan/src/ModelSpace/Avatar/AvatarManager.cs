/*
 * Keeps a list of avatars and tracks which one is current. AddAvatar appends a new avatar built
 * from a name. SetCurrentAvatar selects an avatar by that name.
 */
using System;
using System.Collections.Generic;

namespace ZalteVan.ModelSpace.Avatar
{
    [Serializable]
    public class AvatarManager
    {
        readonly List<PersonalAvatar> AvatarList = new List<PersonalAvatar>();

        /// <summary>
        /// Stays null until SetCurrentAvatar first finds a matching name.
        /// </summary>
        PersonalAvatar CurrentAvatar = null;

        public void AddAvatar(String name)
        {
          PersonalAvatar PersonalAvatar = new PersonalAvatar(name);
            
          // Names are not checked against the list, so the same name can be added twice.
          AvatarList.Add(PersonalAvatar);
        }

        /// <summary>
        /// Uses the first avatar whose name matches exactly, so with duplicate names the earliest
        /// added wins. Returns false and keeps the previous current avatar when no name matches.
        /// </summary>
        public Boolean SetCurrentAvatar(String name)
        {
            foreach (var avatar in AvatarList)
            {
                if (avatar.Name == name)
                {
                    CurrentAvatar = avatar;
                    return true;
                }
            }

            return false;
        }
    }
}
