/*
 * Holds a list of XNA components that a game screen updates and draws. Input is polled before the
 * components run, so they all see the current frame's input. Only enabled components are updated,
 * and only visible drawable ones are drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.DORVADEX.XNA;
using Microsoft.Xna.Framework;

namespace ZalteVan.Controllers.GameScene
{
	[Serializable]
	public class Scene
	{
		public XnaInput Input { get; private set; }
		public List<GameComponent> Components { get; private set; }

		public Scene()
		{
			Components = new List<GameComponent>();

			Input = new XnaInput();
		}

		public virtual void Show() { }
		public virtual void Hide() { }

		public virtual void Initialize() { }

		public virtual void Update(GameTime gameTime)
		{
			Input.Update(gameTime);
			// Components must not be added or removed during this loop, or List enumeration throws
			// InvalidOperationException.
			foreach (var component in Components.Where(t => t.Enabled)) { component.Update(gameTime); }
		}

		public virtual void Draw(GameTime gameTime)
		{
			foreach (var component in Components)
			{
				DrawableGameComponent d = component as DrawableGameComponent;
				// Draw checks Visible only, so a disabled but visible component is still drawn.
				if(d != null && d.Visible)
				{
					d.Draw(gameTime);
				}
			}
		}
	}
}
