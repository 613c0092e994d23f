/*
 * Keeps the scenery objects placed in the scene, each cloned from a prototype found by model name,
 * and passes them update, draw and shadow calls each frame. Each scenery may be associated with a
 * map hex. Its PiecesHere count is then rebuilt from the visible pieces on that hex whenever a
 * piece moves, a turn is set up or line of sight is rebuilt. The constructor subscribes to these
 * three static events. Copies keep only scenery with no association.
 */
namespace ZalteVan.ViewSpace.Scenery
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Application;
    using Controllers;
    using Controllers.GameStates;
    using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using ModelSpace.ContextSpace;
    using ModelSpace.Map;
    using ModelSpace.Map.Coordinates;
    using ModelSpace.Map.TerrainStuff;
    using ModelSpace.Pieces;
    using ModelSpace.Players;
    using ViewSpace.Cameras;
    using DORVADEX.Patterns.IPrototype;

    [Serializable]
	public class SceneryManager
	{
        /// <summary>
        /// Used for the recount after piece moves and line-of-sight rebuilds; turn setup uses the
        /// piece manager of the context it is given.
        /// </summary>
        private readonly PieceManager PieceManager;

        private readonly List<Scenery> List;


        /// <summary>
        /// Not serialized, so a deserialized manager holds the default null here.
        /// </summary>
        [NonSerialized]
        private readonly ZalteVan ZalteVan;

        /// <summary>
        /// When true, hidden pieces also count toward PiecesHere.
        /// </summary>
        public bool AllPiecesVisible
        { get; set; }


        public ReadOnlyCollection<Scenery> SceneryList
        {
            // The wrapper reads the live list, so later changes show through, but callers cannot
            // add or remove.
            get { return List.AsReadOnly(); }
        }

        /// <summary>
        /// Only model name, position and rotation carry over, each new item being a fresh prototype
        /// clone. Any item whose model name no longer resolves to a prototype is dropped.
        /// </summary>
        public SceneryManager MakeCopyWithOnlyUnassociatedItems()
        {
            var newSceneryManager = new SceneryManager(ZalteVan, PieceManager);

            foreach (var item in List)
            {
                if (item.MapViewAssociation == null)
                {
                    newSceneryManager.AddScenery(
                        item.ModelName, item.Position, null, item.Rotation);
                }
            }


            return newSceneryManager;
        }

        public void Remove(Scenery scenery)
        {
            List.Remove(scenery);
        }

        public void Remove(List<Scenery> sceneryList)
        {
            // Every occurrence of any listed item is removed, duplicates included.
            List.RemoveAll(sceneryList.Contains);
        }


		/// <returns> The number of Sceneries that were removed. </returns>
		public int Remove(Predicate<Scenery> criterion)
        {
            return List.RemoveAll(criterion);
        }

        // rotate items which match the criteria by the given amount along the XZ plane
        public void Rotate(Predicate<Scenery> criterion, float xzRotation)
        {
            // Rotation is added to the current value, not assigned; the list itself is not changed
            // during the loop.
            foreach (var scenery in List.Where(x => criterion(x)))
            {
                scenery.Rotation += xzRotation;
           }
        }

        public SceneryManager(ZalteVan zalteVan, PieceManager pieceManager)
        {
            ZalteVan = zalteVan;
            PieceManager = pieceManager;
            List = new List<Scenery>();

            // The static events keep a reference to every constructed manager, copies included, so
            // each one receives these recount calls.
            IPieceMover.PieceMovedEvent += PieceMovedHandler;
            TurnSetupState.TurnSetupingHandler += TurnSetupHandler;
            Context.RebuildLosHandler += Context_RebuildLosHandler;
        }

        public int Count
        {
            get { return List.Count; }
        }


	    /// <summary>
	    /// The association is set after creation because the two-argument overload always clears
	    /// it.
	    /// </summary>
	    public Scenery AddScenery(string modelName, WorldCoord worldCoord, MapViewAssociation assoc)
		{
			var newScenery = AddScenery(modelName, worldCoord);

			if (newScenery != null)
				newScenery.MapViewAssociation = assoc;

			return newScenery;
		}

	    public void AddScenery(string modelName, WorldCoord worldCoord, MapViewAssociation assoc, float rotation)
		{
			var newScenery = AddScenery(modelName, worldCoord, assoc);

			if (newScenery != null)
				newScenery.Rotation = rotation;
		}

		public Scenery AddScenery(string modelName, WorldCoord worldCoord)
        {
            // A model name with no prototype yields null and adds nothing; each overload passes
            // that null on or checks for it.
            var sceneryPrototype = SceneryPrototype.FindScenery(modelName);

            if (sceneryPrototype != null)
            {
                var scenery = ((IPrototype<Scenery>)sceneryPrototype).Clone();
                // Cleared so that a clone never keeps an association it may have picked up from
                // the prototype.
                scenery.MapViewAssociation = null;
                scenery.Position = worldCoord;
                List.Add(scenery);
                return scenery;
            }
            return null;
        }

        public Scenery AddSceneryUniquely(string modelName, WorldCoord worldCoord)
        {
            // Returns null both for a duplicate and for an unknown model, so callers cannot tell
            // which happened.
            if (IsSceneryOnListHereAlready(modelName, worldCoord)) return null;
            return AddScenery(modelName, worldCoord);
        }

        private bool IsSceneryOnListHereAlready(string modelName, WorldCoord worldCoord)
        {
            // A match needs the same file name without directory or extension and exactly equal x
            // and z; y is ignored. Example: "trees/oak.x" at (3, 0, 7) blocks "oak.fbx" at (3, 2,
            // 7).
            return List.Any(x => Path.GetFileNameWithoutExtension(x.ModelName) == Path.GetFileNameWithoutExtension(modelName) && x.Position.x == worldCoord.x && x.Position.z == worldCoord.z);
        }

        public void Clear()
        {
            List.Clear();
        }

		public void Update(GameTime gameTime)
		{
            foreach (var scenery in List)
            {
                scenery.Update(gameTime);
            }
		}

		public void Draw(LineOfSight los, Effect useEffect, GameTime gameTime, QuakeCamera fpsCam, TeamName? visTeam, PlayerName? visPlayer, Vector3 lightDirection, GraphicsDevice device)
		{
		    foreach (var scenery in List)
		    {
		        scenery.Draw(los, device, useEffect, gameTime, fpsCam, visTeam, visPlayer, lightDirection);
		    }
		}

        public void DrawShadows(GameTime gameTime, QuakeCamera fpsCam, Terrain.ShadowCaster shadowCaster)
        {
            foreach (var scenery in List)
            {
                shadowCaster.DrawShadows(scenery.SuperModel, fpsCam.ProjectionMatrix, fpsCam.ViewMatrix, scenery.WorldMatrix);
            }
        }

        private void TurnSetupHandler(Context context)
        {
            SetPiecesInAssociation(context.PieceManager);
        }

        private void PieceMovedHandler(Piece piece, MapCoord from)
        {
            SetPiecesInAssociation(PieceManager);
        }

        private void Context_RebuildLosHandler()
        {
            SetPiecesInAssociation(PieceManager);
        }

        /// <summary>
        /// The cost is pieces times scenery items. Example: two visible pieces on a hex with one
        /// associated scenery give that scenery a PiecesHere of 2. A hidden piece adds nothing
        /// unless AllPiecesVisible is set.
        /// </summary>
        private void SetPiecesInAssociation(PieceManager pieceManager)
        {
            // Counts are added up from zero on every call, so the reset stops earlier passes from
            // piling up.
            foreach (var scenery in List)
                scenery.PiecesHere = 0;

            foreach (var piece in pieceManager)
            {
                if (piece.HumanVisible || AllPiecesVisible)
                    foreach (var scenery in List)
                    {
                        if (scenery.MapViewAssociation != null && piece.MapPos == scenery.MapViewAssociation.Coord)
                            scenery.PiecesHere++;
                    }
            }
        }
	}
}
