using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ZalteVan.DORVADEX.Keyboards
{
	/// <summary>
	/// Runs each bound PressAction once when its key goes down, if shift and control are held exactly as bound.
	/// </summary>
	public class KeyboardManager
	{
		private readonly List<PressAction> Actions = new List<PressAction>();

		public void Clear()
		{
			Actions.Clear();
		}

		public void Add(PressAction pressAction)
		{
			Actions.Add(pressAction);
		}

		public void Update(GameTime gameTime, KeyboardState now, KeyboardState last)
		{
			bool shift = now.IsKeyDown(Keys.LeftShift) || now.IsKeyDown(Keys.RightShift);
			bool control = now.IsKeyDown(Keys.LeftControl) || now.IsKeyDown(Keys.RightControl);
			// A copy, because an action may rebind the keys of the state it runs in.
			foreach (PressAction a in Actions.ToArray())
			{
				if (!now.IsKeyDown(a.key) || last.IsKeyDown(a.key) || a.shift != shift || a.control != control)
					continue;
				if (a.command != null)
					a.command.Execute();
				if (a.delCommand != null)
					a.delCommand();
				if (a.KeyPressingHandler != null)
					a.KeyPressingHandler(a.Tokens);
			}
		}
	}
}
