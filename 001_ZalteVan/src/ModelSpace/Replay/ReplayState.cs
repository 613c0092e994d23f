/*
 * Records replay snapshots of the board. A ReplayState copies every piece of a PieceManager into
 * ReplayPiece objects when it is built, and carries a description and a list of map coordinates to
 * kill before replay. ReplayManager keeps the states in the order they were added and is shared
 * through its static Instance. GetState wraps the index around the number of states. The two
 * MapLimits overloads compute a bounding box over every piece of every stored state, one in world
 * x/z and one in map U/V.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Replay
{
    [Serializable]
    public class ReplayState
    {
        /// <summary>
        /// Set through the object initializer in ReplayManager.AddState, after the constructor has
        /// filled PieceList.
        /// </summary>
        public string              Description;
        public List<ReplayPiece>   PieceList = new List<ReplayPiece>();
        public List<MapCoord>      KillList  = new List<MapCoord>();       // pieces to kill before replay

        // constructor -- needs PieceManager to set the properties
        public ReplayState( PieceManager man )
        {
            // convert the standard Piece(s) to Replay version of Piece(s)
            foreach(Piece p in man)
            {
                // One ReplayPiece per piece, in the manager's enumeration order. The list is built
                // once here, so pieces added to the manager later are not in it.
                PieceList.Add( new ReplayPiece( p ) );
            }
        }

    } // end of class ReplayState




    [Serializable]
    public class ReplayManager
    {
        public List<ReplayState>       StateList    = new List<ReplayState>();       // each ActivationIndex spawns a new ReplayState

        public void Clear()
        {
            StateList.Clear();
        }

        public int NumberOfStates
        {
            get { return StateList.Count; }
        }

        public void AddState( PieceManager man, string desc )
        {
            ReplayState     replayState = new ReplayState(man) { Description = desc };

            StateList.Add( replayState );
        }

        public void AddState( PieceManager man, string desc, IEnumerable<MapCoord> killList )
        {
            ReplayState     replayState = new ReplayState( man ) { Description = desc };
            // List.AddRange throws ArgumentNullException for a null killList, and in that case the
            // state is not added.
            replayState.KillList.AddRange( killList );
            StateList.Add( replayState );
        }

        public ReplayState GetState( int index )
        {
            // An empty list returns null, which also keeps the modulo below from dividing by zero.
            if ( StateList.Count == 0 )
                return null;

            // The index wraps around: with 5 states, index 7 gives state 2. A negative index is
            // not wrapped, because C# % keeps the sign (-1 % 5 is -1), and the list indexer then
            // throws.
            int    idx = index % StateList.Count;

            return StateList[ idx ];
        }

        // used for testing: provide screen orientation
        public void MapLimits( out Vector2 topLeft, out Vector2 bottomRight )
        {
            // Nullable bounds mean no piece has been seen yet, so the first piece sets all four.
            float? topMost    = null;
            float? bottomMost = null;

            float? leftMost   = null;
            float? rightMost  = null;

            foreach ( ReplayState replayState in StateList )
            {
                foreach ( ReplayPiece replayPiece in replayState.PieceList )
                {
                    // Each piece's map coordinate is converted to world space; top is the smallest
                    // z and left the smallest x.
                    WorldCoord    wc = ( WorldCoord ) replayPiece.Coord;

                    if ( !topMost.HasValue || ( wc.z < topMost.Value ) )
                    {
                        topMost = wc.z;
                    }

                    if ( !bottomMost.HasValue || ( wc.z > bottomMost.Value ) )
                    {
                        bottomMost = wc.z;
                    }

                    if ( !leftMost.HasValue || ( wc.x < leftMost.Value ) )
                    {
                        leftMost = wc.x;
                    }

                    if ( !rightMost.HasValue || ( wc.x > rightMost.Value ) )
                    {
                        rightMost = wc.x;
                    }
                }

            }

            // With no pieces in any state, both outputs stay zero vectors. For example, pieces at
            // (x 2, z 5) and (x -1, z 8) give topLeft (-1, 5) and bottomRight (2, 8).
            topLeft     = new Vector2();
            bottomRight = new Vector2();
            if ( topMost.HasValue )
                topLeft = new Vector2( leftMost.Value, topMost.Value );

            if ( bottomMost.HasValue )
                bottomRight = new Vector2( rightMost.Value, bottomMost.Value );
        }

        // used for testing: provide screen orientation
        public void MapLimits( out MapCoord topLeft, out MapCoord bottomRight )
        {
            // Same bounding box in map coordinates, with V as the vertical axis and U as the
            // horizontal. The values are held as float? and passed back to MapCoord's constructor.
            float? topMost    = null;
            float? bottomMost = null;

            float? leftMost   = null;
            float? rightMost  = null;

            foreach ( ReplayState replayState in StateList )
            {
                foreach ( ReplayPiece replayPiece in replayState.PieceList )
                {
                    MapCoord    mc = replayPiece.Coord;

                    if ( !topMost.HasValue || ( mc.V < topMost.Value ) )
                    {
                        topMost = mc.V;
                    }

                    if ( !bottomMost.HasValue || ( mc.V > bottomMost.Value ) )
                    {
                        bottomMost = mc.V;
                    }

                    if ( !leftMost.HasValue || ( mc.U < leftMost.Value ) )
                    {
                        leftMost = mc.U;
                    }

                    if ( !rightMost.HasValue || ( mc.U > rightMost.Value ) )
                    {
                        rightMost = mc.U;
                    }
                }

            }

            // With no pieces, both outputs stay default MapCoords.
            topLeft     = new MapCoord();
            bottomRight = new MapCoord();
            if ( topMost.HasValue )
                topLeft = new MapCoord( leftMost.Value, topMost.Value );

            if ( bottomMost.HasValue )
                bottomRight = new MapCoord( rightMost.Value, bottomMost.Value );
        }

        /// <summary>
        /// Single shared manager reached through this public static field, which other code can
        /// reassign.
        /// </summary>
        static public ReplayManager Instance = new ReplayManager();
    } // end of class ReplayManager

}
