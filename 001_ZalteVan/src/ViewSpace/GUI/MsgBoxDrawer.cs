/*
 * Draws a frame from nine tile textures around any rectangle, after snapping its corners to
 * multiples of the static Size. LoadContent must run before Resize or Draw, because it loads the
 * tiles and sets Size from the top-left tile's width. Size is then used as both tile width and
 * tile height. Resize snaps a caller's coordinates the same way Draw does, so content can be
 * placed inside the frame that is actually drawn.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion

namespace ZalteVan.ViewSpace.GUI
{
    public class MsgBoxDrawer
    {
        protected Texture2D BoxTopLeft;
        protected Texture2D BoxTop;
        protected Texture2D BoxTopRight;
        protected Texture2D BoxLeft;
        protected Texture2D BoxMid;
        protected Texture2D BoxRight;
        protected Texture2D BoxBotLeft;
        protected Texture2D BoxBot;
        protected Texture2D BoxBotRight;
        /// <summary>
        /// Static, so it is shared with every subclass: whichever LoadContent ran last sets the
        /// step used by all drawers.
        /// </summary>
        public static float Size;

        #region Instancing

        private static MsgBoxDrawer _instance;

        public static MsgBoxDrawer Instance
        {
            // Created on first access; a subclass's own Instance is a separate object.
            get { return _instance ?? (_instance = new MsgBoxDrawer()); }
        }

        #endregion

        public virtual void LoadContent(ContentManager content)
        {
            BoxTopLeft = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox5_01");
            BoxTop = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox5_02");
            BoxTopRight = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox5_04");
            BoxLeft = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox5_05");
            BoxMid = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox5_06");
            BoxRight = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox5_08");
            BoxBotLeft = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox5_13");
            BoxBot = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox5_14");
            BoxBotRight = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox5_16");

            Size = BoxTopLeft.Width;
        }

        public void Resize(ref Vector2 topLeft, ref Vector2 botRight)
        {
            // Math.Round goes to the nearest multiple, with exact halves going to the even one;
            // e.g. with Size 16, X 23 gives 23/16 = 1.4375, rounded to 1, so 16.
            topLeft =
                new Vector2(
                    (float)Math.Round(topLeft.X / Size) * Size,
                    (float)Math.Round(topLeft.Y / Size) * Size);
            botRight =
                new Vector2(
                    (float)Math.Round(botRight.X / Size) * Size,
                    (float)Math.Round(botRight.Y / Size) * Size);
        }

        public void Draw(SpriteBatch batch, Color color, Vector2 topLeft, Vector2 botRight)
        {
            var xDisp = new Vector2(Size, 0);
            var yDisp = new Vector2(0, Size);
            // The vectors are passed by value, so this snapping leaves the caller's values
            // untouched; Resize yields the same result.
            topLeft =
                new Vector2(
                    (float)Math.Round(topLeft.X / Size) * Size,
                    (float)Math.Round(topLeft.Y / Size) * Size);
            botRight =
                new Vector2(
                    (float)Math.Round(botRight.X / Size) * Size,
                    (float)Math.Round(botRight.Y / Size) * Size);

            // Fills the interior row by row, stopping one tile short of each edge; e.g. with Size
            // 16, topLeft (16,16) and botRight (80,64) give columns at x 32 and 48 and one row at
            // y 32, so two middle tiles.
            var pos = topLeft + yDisp;
            while (pos.Y < botRight.Y - Size)
            {
                pos.X = topLeft.X + Size;
                while (pos.X + Size < botRight.X)
                {
                    batch.Draw(BoxMid, pos, color);
                    pos += xDisp;
                }
                pos += yDisp;
            }

            // Edges run only between the corners, so a snapped box two tiles or less across draws
            // none.
            pos = topLeft + xDisp;
            while (pos.X + Size < botRight.X)
            {
                batch.Draw(BoxTop, pos, color);
                pos += xDisp;
            }

            pos = new Vector2(topLeft.X + Size, botRight.Y - Size);
            while (pos.X + Size < botRight.X)
            {
                batch.Draw(BoxBot, pos, color);
                pos += xDisp;
            }

            pos = topLeft + yDisp;
            while (pos.Y < botRight.Y - Size)
            {
                batch.Draw(BoxLeft, pos, color);
                pos += yDisp;
            }

            pos = new Vector2(botRight.X - Size, topLeft.Y + Size);
            while (pos.Y < botRight.Y - Size)
            {
                batch.Draw(BoxRight, pos, color);
                pos += yDisp;
            }

            // Corners are submitted last, after the edge and middle tiles; in a box one tile
            // across the corners overlap each other.
            batch.Draw(BoxTopLeft, topLeft, color);
            batch.Draw(BoxTopRight, new Vector2(botRight.X - Size, topLeft.Y), color);
            batch.Draw(BoxBotLeft, new Vector2(topLeft.X, botRight.Y - Size), color);
            batch.Draw(BoxBotRight, new Vector2(botRight.X - Size, botRight.Y - Size), color);
        }
    }
}
