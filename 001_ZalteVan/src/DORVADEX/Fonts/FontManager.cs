namespace ZalteVan.DORVADEX.Fonts
{
    using System.ComponentModel;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The font manager.
    /// </summary>
    public static class FontManager
    {
        /// <summary>
        /// The main menu font.
        /// </summary>
        public static SpriteFont MainMenuFont;

        /// <summary>
        /// Gets the default font.
        /// </summary>
        public static SpriteFont DefaultFont { get; private set; }

        /// <summary>
        /// Gets the stencil medium.
        /// </summary>
        public static SpriteFont StencilMedium { get; private set; }

        /// <summary>
        /// Gets the stencil large.
        /// </summary>
        public static SpriteFont StencilLarge { get; private set; }

        /// <summary>
        /// Gets the report font.
        /// </summary>
        public static SpriteFont ReportFont { get; private set; }

        /// <summary>
        /// Gets the report font header.
        /// </summary>
        public static SpriteFont ReportFontHeader { get; private set; }

        /// <summary>
        /// Gets the numbers.
        /// </summary>
        public static SpriteFont Numbers { get; private set; }

        /// <summary>
        /// Gets the small simple.
        /// </summary>
        public static SpriteFont SmallSimple { get; private set; }

        /// <summary>
        /// Loads the content.
        /// </summary>
        /// <param name="content">The content.</param>
        [Localizable(false)]
        public static void LoadContent(ContentManager content)
        {
            MainMenuFont = content.Load<SpriteFont>("Fonts//U.S.101");
            StencilMedium = content.Load<SpriteFont>("Fonts//BerlinSmallCaps");
            StencilLarge = content.Load<SpriteFont>("Fonts//BerlinSmallCapsLarge");
            ReportFont = content.Load<SpriteFont>("Fonts//BerlinSmallCapsSmall");
            ReportFontHeader = content.Load<SpriteFont>("Fonts//BerlinSmallCapsSmall2");
            DefaultFont = ReportFont;
            Numbers = content.Load<SpriteFont>("Fonts//BebasFont");
            SmallSimple = content.Load<SpriteFont>("Fonts//SmallSimple");
        }
    }
}
