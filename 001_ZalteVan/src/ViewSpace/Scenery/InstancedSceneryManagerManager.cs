/*
 * Keeps a list of instanced-scenery managers, one per model, and routes instance requests to them
 * by name. New managers are created from a model name and appended; AddInstance finds the manager
 * with that exact name and does nothing when there is none. The prefix-based Remove and
 * ListWithPrefix match against only the file-name part of each manager's name. Draw sets shared
 * render state once, draws every manager, and then restores back-face culling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.Controllers;
using ZalteVan.ViewSpace.Cameras;
using System.IO;

namespace ZalteVan.ViewSpace.Scenery
{
	[Serializable]
	public class InstancedSceneryManagerManager
	{
		List<InstancedSceneryManager> ManagerList { get; set; }
		[NonSerialized]
		public int ReferenceAlpha = 128;

		public InstancedSceneryManagerManager()
		{
			ManagerList = new List<InstancedSceneryManager>();
		}

		public void Clear()
		{
			// Empties each manager's instances but keeps the managers, so instances can be added
			// again without reloading models.
			foreach (InstancedSceneryManager ism in ManagerList)
			{
				ism.Clear();
			}
		}
		public void Add(InstancedSceneryManager manager)
		{
			ManagerList.Add(manager);
		}

		public InstancedSceneryManager Add(string modelName, ContentManager content, Application.ZalteVan zalteVan, float swayAmplitude)
		{
			InstancedSceneryManager ism = Add(modelName, content, zalteVan);
			if (ism != null)
			{
				ism.SetSwayAmplitude(swayAmplitude);
			}

			return ism;
		}

		public InstancedSceneryManager Add(string modelName, ContentManager content, Application.ZalteVan zalteVan)
		{
			InstancedScenery instancedScenery = new InstancedScenery(content, modelName);
			InstancedSceneryManager ism = new InstancedSceneryManager(zalteVan, instancedScenery);
			Add(ism);
			return ism;
		}

		public void AddInstance(string name, WorldCoord worldCoord, MapViewAssociation assoc)
		{
			InstancedSceneryManager ism = Find(name);
			if (ism == null) { return; }
			ism.AddInstance(worldCoord, assoc);
		}

		public void AddInstance( string name, WorldCoord worldCoord, float rotation, float scale,
			float tintRed, float tintGreen, float tintBlue,
			float angleOffset,
			MapViewAssociation assoc)
		{
			InstancedSceneryManager ism = Find(name);
			if (ism == null) { return; }
			ism.AddInstance( worldCoord, rotation, scale,
			tintRed, tintGreen, tintBlue,
			angleOffset,
			assoc);
		}

		public int Remove(string prefix, Predicate<InstancedSceneryManager.InstanceParameters> criterion)
		{
			// A null prefix removes nothing and returns 0.
			if (prefix == null) { return 0; }
			int count = 0;
			foreach (InstancedSceneryManager ism in ManagerList)
			{
				// Only the file-name part is compared. Example: a manager named "Scenery\Bush01"
				// matches the prefix "Bush" but not "Scenery".
				if (Path.GetFileName(ism.Name).StartsWith(prefix))
				{
					// The return value is the total number of instances removed across all
					// matching managers.
					count += ism.Remove(criterion);
				}
			}
			return count;
		}

		public int Remove(Predicate<InstancedSceneryManager.InstanceParameters> criterion)
		{
			int count = 0;
			foreach (InstancedSceneryManager ism in ManagerList)
			{
				count += ism.Remove(criterion);
			}
			return count;
		}

		public void Draw(GameTime gameTime, QuakeCamera fpsCam, GraphicsDevice device, Vector3 lightDir)
		{
			device.RenderState.SourceBlend = Blend.One;
			device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			// Alpha testing against ReferenceAlpha discards low-alpha pixels, while blending stays
			// off.
			device.RenderState.AlphaTestEnable = true;
			device.RenderState.AlphaBlendEnable = false;
			device.RenderState.ReferenceAlpha = this.ReferenceAlpha;

			// Culling is off so both faces of the scenery are drawn; it is set back to
			// counter-clockwise culling after the loop.
			device.RenderState.CullMode = CullMode.None;

			foreach (InstancedSceneryManager ism in ManagerList)
			{
				ism.Draw(gameTime, fpsCam, lightDir);
			}
			device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
		}

		public InstancedSceneryManager Find(string name)
		{
			// Exact, case-sensitive match on the full name, returning the first match or null.
			return ManagerList.Find(delegate(InstancedSceneryManager x) { return x.Name == name; });
		}

		public List<string> ListWithPrefix(string prefix)
		{
			// Returns full manager names, even though the match is made on the file-name part.
			var v = from man in ManagerList
				where Path.GetFileName(man.Name).StartsWith(prefix)
				select man.Name;
			return v.ToList();
			
		}
	}
}
