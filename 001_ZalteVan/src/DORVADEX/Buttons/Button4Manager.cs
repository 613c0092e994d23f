/*
 * Keeps the list of Button4 buttons the current screen shows, building each with the shared
 * content manager and a viewport-sized rectangle, then updating and drawing the whole list every
 * frame. MakeButton only builds a button, while the AddButton overloads also store it, and only
 * stored buttons are updated, hit-tested and drawn. Clear empties the list so a screen can rebuild
 * its own set, as CommandQueueState.RefreshButtons does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.DORVADEX.XNA;

namespace ZalteVan.DORVADEX.Buttons
{
    [Serializable]
    [System.ComponentModel.Localizable(false)]
    public class Button4Manager
    {
        [NonSerialized()] readonly ContentManager Content;

        readonly GraphicsDevice Device;
        readonly List<Button4> ButtonList;

        /// <summary>
        /// Both flags are public and are reset to false at the start of every Update, so they stay
        /// false unless something sets them during that pass over the buttons.
        /// </summary>
        public bool WasButtonPressedThisUpdate;
        public bool WasMouseOverButtonThisUpdate;

        public Button4Manager(ContentManager content, GraphicsDevice device)
        {
            Content = content;
            Device = device;

            ButtonList = new List<Button4>();
        }

        public void Initialize()
        {
        }

        public void Clear()
        {
            ButtonList.Clear();
        }

        /// <summary>
        /// The returned button is initialized but not stored; unless the caller adds it, this
        /// manager never updates or draws it.
        /// </summary>
        public Button4 MakeButton(string textureName, Vector2 position, float scale)
        {
            // The rectangle handed to each button starts at the top-left corner and spans the full
            // viewport width and the viewport height less 100 pixels.
            Rectangle rect = new Rectangle(0, 0, Device.Viewport.Width, Device.Viewport.Height - 100);
            Button4 button = new Button4(this, textureName, position, scale, rect);
            button.Initialize(Content);
            return button;
        }

        public Button4 MakeButton(Texture2D texture, Vector2 position, float scale)
        {
            Rectangle rect = new Rectangle(0, 0, Device.Viewport.Width, Device.Viewport.Height - 100);
            Button4 button = new Button4(this, texture, position, scale, rect);
            button.Initialize(Content);
            return button;
        }

        public Button4 AddButton(string textureName, Vector2 position) { return AddButton(textureName, position, 1f); }
        public Button4 AddButton(Texture2D texture, Vector2 position) { return AddButton(texture, position, 1f); }
        public Button4 AddButton(Texture2D texture, Vector2 position, float scale)
        {
            Button4 button = MakeButton(texture, position, scale);
            ButtonList.Add(button);

            return button;
        }

        public Button4 AddButton(string textureName, Vector2 position, float scale)
        {
            Button4 button = MakeButton(textureName, position, scale);
            ButtonList.Add(button);

            return button;
        }

        public Button4 AddButton(Button4 btn, Vector2 position)
        {
            btn.Position = position;
            btn.Initialize(Content);
            ButtonList.Add(btn);
            return btn;
        }

        public Button4 AddButtonToRight(string textureName, Vector2 position, float scale)
        {
            Rectangle rect = new Rectangle(0, 0, Device.Viewport.Width, Device.Viewport.Height - 100);
            Button4 button = new Button4(this, textureName, position, scale, rect);
            button.Initialize(Content);
            // Shifts the button left by its scaled width so the given position marks its right
            // edge; for example x 800, Width 100 and scale 0.8 give x 720.
            button.Position -= new Vector2(button.Width * scale, 0);

            ButtonList.Add(button);

            return button;
        }

        public void Update(GameTime gameTime, XnaInput input)
        {
            Controllers.CursorStuff.CursorManager.Instance.Button = false;

            WasButtonPressedThisUpdate = false;
            WasMouseOverButtonThisUpdate = false;

            // The indexed loop reads Count on each pass, so changes to the list made while buttons
            // update do not throw as a foreach enumerator would.
            for (int p = 0; p < ButtonList.Count; p++)
            {
                Button4 button = ButtonList[p];
                button.Update(gameTime, input);
            }
        }

        public bool IsCursorOverButton()
        {
            return ButtonList.Any(t => t.IsCursorOverButton());
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, GraphicsDevice device)
        {
            // Alpha blending is set up before the sprite batch begins and switched off again after
            // it ends; the source and destination blend settings are left as set here.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            spriteBatch.Begin();

            for (int p = 0; p < ButtonList.Count; p++)
            {
                Button4 button = ButtonList[p];
                button.Draw(gameTime, spriteBatch);
            }

            spriteBatch.End();

            device.RenderState.AlphaBlendEnable = false;
        }
    }
}
