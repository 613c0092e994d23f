/*
 * Keeps observer entries without drawing anything: Draw is empty, and GetMessageListCopy locks the
 * shared List and returns its non-null String values as a new list.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.Controllers.Reports.Observers
{
	public class SilentObserver : GameObserver
	{
		public List<string> GetMessageListCopy()
		{
			lock (List)
			{ 
				var result = List.Where(s => s.String != null).Select(s=>s.String);
				return result.ToList();
			}
		}
		public override void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch batch) { }
    }
}
