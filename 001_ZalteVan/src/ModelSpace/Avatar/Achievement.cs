/*
 * Holds an achievement's name and description, publicly readable but set only inside the class,
 * along with its type and texture.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Avatar
{
    public class Achievement
    {
        public string Name { get; private set; }

        public string Description { get; private set; }

        AchievementTypes Type;

        Texture2D Texture;
    }
}
