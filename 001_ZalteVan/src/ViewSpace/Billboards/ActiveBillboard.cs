/*
 * Binds one piece to one billboard slot in a BillboardManager and keeps that slot following the
 * piece. The slot sits above the piece, 0.2 units up for a piece selector and 3.5 for any other
 * billboard. Update recomputes the position on every call, keeps it above the terrain and spreads
 * several billboards on a circle around the piece. A manager whose slot moved is added to the
 * dirty list. Remove gives the slot back and Clear drops the references, so later updates do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using Microsoft.Xna.Framework;

namespace ZalteVan.ViewSpace.Billboards
{
    [Serializable]
    [DebuggerDisplay("Name = {Name}")]
    public class ActiveBillboard
    {
        const float PieceSelectorDy = 0.2f;
        const float BillboardDy = 3.5f;
        /// <summary>
        /// Radius, in world units, of the circle around a piece that holds several non-selector
        /// billboards.
        /// </summary>
        const double MagnitudeOfBillboardCircle = 1.5;

        BillboardLocation Location;
        public IMapHeight MapHeightInterface;

        public Piece Piece
        {
            get;
            private set;
        }

        public BillboardManager Manager
        {
            get;
            private set;
        }

        public string Name
        {
            get
            {
                return Manager.TextureFilename;
            }
        }

        public ActiveBillboard(Piece piece, BillboardManager manager, IMapHeight mapHeightInterface)
        {
            Piece = piece;
            Manager = manager;
            MapHeightInterface = mapHeightInterface;
            Vector3 position = (Vector3)Piece.WorldPos;
            if (manager.BillboardOptions.IsPieceSelector)
            {
                position.Y += PieceSelectorDy;
            }
            else
            {
                position.Y += BillboardDy;
            }
            // The returned location is the handle for later moves and for Remove.
            Location = Manager.AddBillboardByOptions(position);
        }

        /// <summary>
        /// Clear only drops references; Remove is the call that also gives the slot back to the
        /// manager.
        /// </summary>
        public void Clear()
        {
            Piece = null;
            Manager = null;
            Location = null;
        }

        public void Remove()
        {
            Manager.Remove(Location);
            Clear();
        }

        /// <summary>
        /// billboardNumber is this billboard's index among the totalBillboards non-selector
        /// billboards shown for the piece, and sets its angle on the circle.
        /// </summary>
        public void Update(GameTime gameTime, List<BillboardManager> dirtyBillboards, int billboardNumber, int totalBillboards)
        {
            if (Piece == null || Location == null)
            {
                return;
            }

            Vector3 position = (Vector3)Piece.WorldPos;
            if (Manager.BillboardOptions.IsPieceSelector)
            {
                position.Y += PieceSelectorDy;
            }
            else
            {
                position.Y += BillboardDy;
            }

            // A selector stays at the piece's own X and Z and is lifted to sit 0.2 above the
            // terrain when the ground there is higher.
            if (Manager.BillboardOptions.IsPieceSelector)
            {
                float terrainHeight = MapHeightInterface.GetExactTerrainHeight(new WorldCoord(position.X, 0f, position.Z));
                if (terrainHeight > position.Y)
                {
                    if (Manager.BillboardOptions.IsPieceSelector)
                    {
                        position.Y = terrainHeight + PieceSelectorDy;
                    }
                    else
                    {
                        position.Y = terrainHeight + BillboardDy;
                    }
                }
            }
            else if (totalBillboards > 1)
            {
                // With 4 billboards the step is pi/2: billboard 0 moves 1.5 along X, and billboard
                // 1 moves 1.5 along Z.
                double angleStep = MathHelper.TwoPi / totalBillboards;
                double angle = angleStep * billboardNumber;
                position.X += (float)(MagnitudeOfBillboardCircle * Math.Cos(angle));
                position.Z += (float)(MagnitudeOfBillboardCircle * Math.Sin(angle));
                // Terrain is sampled at the offset point, so each billboard clears the ground
                // where it is drawn, not only under the piece.
                float terrainHeight = MapHeightInterface.GetExactTerrainHeight(new WorldCoord(position.X, 0f, position.Z));
                if (Manager.BillboardOptions.IsPieceSelector)
                {
                    terrainHeight += PieceSelectorDy;
                }
                else
                {
                    terrainHeight += BillboardDy;
                }
                if (terrainHeight > position.Y)
                {
                    position.Y = terrainHeight;
                }
            }

            // Only a real move marks the manager dirty, and each manager is listed once however
            // many of its billboards moved.
            if (Location.Position != position)
            {
                Location.Position = position;
                if (!dirtyBillboards.Contains(Manager))
                {
                    dirtyBillboards.Add(Manager);
                }
            }
        }
    }
}
