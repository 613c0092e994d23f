/*
 * Supplies the second frame style: the same nine-tile drawing as MsgBoxDrawer, but LoadContent
 * loads a different set of tile images.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion

namespace ZalteVan.ViewSpace.GUI
{
    public class SimpleMsgBoxDrawer : MsgBoxDrawer
    {
        #region Instancing

        private static SimpleMsgBoxDrawer _instance;

        /// <summary>
        /// Hides the base Instance with its own lazily created object, so MsgBoxDrawer.Instance and
        /// SimpleMsgBoxDrawer.Instance are distinct drawers, each with its own textures.
        /// </summary>
        public static SimpleMsgBoxDrawer Instance
        {
            get { return _instance ?? (_instance = new SimpleMsgBoxDrawer()); }
        }

        #endregion

        public override void LoadContent(ContentManager content)
        {
            BoxTopLeft = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox1_01");
            BoxTop = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox1_02");
            BoxTopRight = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox1_04");
            BoxLeft = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox1_05");
            BoxMid = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox1_06");
            BoxRight = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox1_08");
            BoxBotLeft = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox1_13");
            BoxBot = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox1_14");
            BoxBotRight = content.Load<Texture2D>("Textures/System/MsgBox/MsgBox1_16");

            // Size is the one static field shared with the base class, so loading this style after
            // the other changes the snapping step for both.
            MsgBoxDrawer.Size = BoxTopLeft.Width;
        }
    }
}
