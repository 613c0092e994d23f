/*
 * Builds and draws procedurally generated trees, one generated tree per placed instance.
 * AddInstance loads a tree profile by name, caches it, generates a fresh tree from it and places
 * it with a translation matrix. Add does the same with one fixed profile and no map association.
 * Draw renders in two passes, drawing all trunks before any leaves.
 */
using System;
using System.Collections.Generic;
using LTreesLibrary.Trees;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ZalteVan.Controllers;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ViewSpace.Trees
{
	public class TreeManager
	{
		private readonly ZalteVan.Application.ZalteVan Game;
		public List<SimpleTreeInstance> TreeList = new List<SimpleTreeInstance>();
		/// <summary>
		/// Caches profiles by name so repeated AddInstance calls skip the content lookup; Clear and
		/// Remove do not empty it.
		/// </summary>
		private Dictionary<string, TreeProfile> ProfileDict = new Dictionary<string, TreeProfile>();

		public TreeManager(ZalteVan.Application.ZalteVan game)
		{
			this.Game = game;
		}

		public void Add(WorldCoord worldCoord, Vector3 lightDirection)
		{
			ContentManager content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;
			// Always uses the same fixed profile, whatever the position.
			TreeProfile treeProfile = content.Load<TreeProfile>("Trees/SmallGraywood");
			SimpleTree simpleTree = treeProfile.GenerateSimpleTree();

			Matrix worldMatrix = Matrix.CreateScale(1.0f) * Matrix.CreateTranslation(worldCoord.x, worldCoord.y, worldCoord.z);
			SimpleTreeInstance sti = new SimpleTreeInstance(simpleTree, worldMatrix, null);
			TreeList.Add(sti);
		}
	
		public void Draw(Matrix viewMatrix, Matrix projMatrix)
		{
			foreach (SimpleTreeInstance sti in TreeList)
			{
				sti.SimpleTree.DrawTrunk(
					sti.WorldMatrix,
					viewMatrix,
					projMatrix
				);
			}

			// The leaves pass starts only after every trunk has been drawn.
			foreach (SimpleTreeInstance sti in TreeList)
			{
				sti.SimpleTree.DrawLeaves(
					sti.WorldMatrix,
					viewMatrix,
					projMatrix
				);
			}
		}

		public void AddInstance(string isName, WorldCoord worldCoord, MapViewAssociation assoc)
		{
			ContentManager content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;
			TreeProfile treeProfile;
			if (!ProfileDict.TryGetValue(isName, out treeProfile))
			{
				treeProfile = content.Load<TreeProfile>(isName);
				ProfileDict[isName] = treeProfile;
			}
			
			// A new tree is generated for each instance even when the profile is cached.
			SimpleTree simpleTree = treeProfile.GenerateSimpleTree();

			Matrix worldMatrix = Matrix.CreateTranslation(worldCoord.x, worldCoord.y, worldCoord.z);
			SimpleTreeInstance sti = new SimpleTreeInstance(simpleTree, worldMatrix, assoc);
			TreeList.Add(sti);
		}

		public List<string> ListWithPrefix(string getTreePrefix)
		{
			// Returns the prefix itself as the only name, with no lookup of loaded profiles.
			return new List<string> { getTreePrefix };
		}

		public void Remove(Predicate<SimpleTreeInstance> func)
		{
			// Removes every instance matching the predicate.
			TreeList.RemoveAll(func);
		}

		public void Clear()
		{
			TreeList.Clear();
		}
	}
}
