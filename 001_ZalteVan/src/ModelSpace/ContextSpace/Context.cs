/*
 * Holds the turn and activation state of one game, with one PlayerContext per player kept in a
 * dictionary; most properties (moving piece, active pieces, APs, caps, pass flags, order mode)
 * forward to the entry of the active player. Handlers subscribed in the constructor react to turn
 * setup, the next-player command, piece destruction and option changes by resetting or rebuilding
 * selection, movement and line of sight. RebuildLOS recomputes sight for one team's pieces and,
 * for a local human, sets each piece's HumanVisible flag and the fog texture. Most accessors index
 * the dictionary by m_ActivePlayer, so ActivePlayer must be set before they are used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using ZalteVan.Application;
using ZalteVan.Application.OptionsForms;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX.PublisherAndSubscriber;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.ContextSpace
{
	/// <summary>
	/// GameScene and m_GameTime are not serialized; Restore copies the serialized state from
	/// another Context into this one, whose GameScene came from the constructor.
	/// </summary>
	[Serializable]
	public class Context : IOptionStringStorageSpot
	{

		#region delegates
		/// <summary>
		/// Raised by the MovingPiece setter with the new value, which may be null.
		/// </summary>
		public static event Action<Piece> PieceMovingPieceSetting;

		/// <summary>
		/// Raised at the end of RebuildLOS whenever an active player is set, after any human-only
		/// work.
		/// </summary>
		public static event Action RebuildLosHandler;
		#endregion

		#region fields
		[NonSerialized] public readonly GameScene GameScene;
		public bool ActivePlayerFinishedUnitActivation;

		private int m_TurnNumber;
		private TeamName m_ActiveTeam;
		private Player m_ActivePlayer;

		/// <summary>
		/// Keyed by the Player objects enumerated from the PlayerManager at construction; Restore
		/// replaces it with the dictionary of the source Context.
		/// </summary>
		private Dictionary<Player, PlayerContext> PlayerContextDict;

		/// <summary>
		/// When unset, the GameTime getter hands out a fresh GameTime instead of null.
		/// </summary>
		[NonSerialized] private GameTime m_GameTime;

		private string m_OptionString;

		public static Subject TurnEventsSubject = new Subject();

		#endregion

		#region ctor
		public Context(GameScene gameScene, PlayerManager playerManager)
		{
			this.GameScene = gameScene;
			this.PlayerContextDict = new Dictionary<Player, PlayerContext>();
			// Two PlayerContexts are made per player but only the first is stored; the second is
			// reachable only through Sister, which SisterCaps reads and writes.
			foreach( Player player in playerManager )
			{
				PlayerContext human = new PlayerContext( this, player.Name );
				PlayerContext alien = new PlayerContext( this, player.Name );
				this.PlayerContextDict.Add( player, human );
				human.Sister = alien;
				alien.Sister = human;
			}
			Piece.Publisher.AddDestructionSubscriber( new UISubscriber<Piece>( DestroyPiece ) );

			// These are static events, so they keep a reference to this instance and call into it
			// from anywhere they are raised.
			NextPlayer_Command.ExecutingHandler += NextPlayer_Command_ExecutingHandler;
			GameScene.GameDoneLoadingHandler += GameScene_GameDoneLoadingHandler;
			TurnSetupState.TurnSetupingHandler += TurnSetupState_TurnSetupingHandler;


			// Both option sources lead to the same model reload.
			OptionsWpfControl.UnitModelsChanging += OptionsWpfControl_UnitModelsChanging;
			OptionManager.UnitModelsChanging += OptionsWpfControl_UnitModelsChanging;
		}

		#endregion ctor

		

		#region event handlers

		#region change unit models
		private void OptionsWpfControl_UnitModelsChanging()
		{
			// Gives PieceManager this context before LoadModels runs on the worker thread.
			PieceManager.InitLoadModelsContext( this );

			Thread modelThread = new Thread( PieceManager.LoadModels );
			// The long-task state records the current state and watches the model-load subject; it
			// is pushed before the thread starts so the loading state is in place before any load
			// progress.
			Machine.LongTaskState = new LongTaskState( "Loading Unit Models",
				false,GameScene,this,Machine,modelThread,new List<Subject>{PiecePrototype.ModelLoadSubject},
				Machine.CurrentState );

			Machine.PushStateCommand( (int)GameSceneStateMachine.States.LongTask ).Execute();
			modelThread.Start();
		}
		#endregion change unit models
		/// <summary>
		/// Writes each PlayerContext directly rather than through MovingPiece, so no SelectUnit
		/// notification or PieceMovingPieceSetting event fires here; the activation counter
		/// restarts at 1.
		/// </summary>
		private void TurnSetupState_TurnSetupingHandler(Context context)
		{
			foreach (var kvp in this.PlayerContextDict)
			{
				kvp.Value.ActivePieces.Clear();
				kvp.Value.MovingPiece = null;
			}
			this.ActivationNumberForTurn = 1;
			foreach (var kvp in this.PlayerContextDict)
			{
				kvp.Value.PassedLastTurn = false;
			}
		}

		private void GameScene_GameDoneLoadingHandler()
		{
			RebuildLOS( null );
		}
		
		/// <summary>
		/// First clears selection, moving flags, bonus moves and highlights on every piece, then
		/// re-applies selection for the moving and active pieces of whichever player is active when
		/// this runs.
		/// </summary>
		private void NextPlayer_Command_ExecutingHandler( Context context )
		{
			PassedLastTurn = false;
			foreach (Piece piece in PieceManager)
			{
				piece.Selected = false;
				piece.SelectedForMoving = false;
			}
			OrderMode.SwitchOrderMode( OrderMode.Type.Normal );
			foreach (Piece piece in PieceManager)
			{
				piece.Mover.ResetBonusMoves();
			}
			HexMap.MoveSelection.Clear();

			#region second half of OnTransitionCompletedHandler

			if (MovingPiece != null)
			{
				// Recomputes reachable hexes with the APs the order mode allows before
				// highlighting them.
				int moveAps = OrderMode.GetAPsAvailable( MovingPiece );
				MovingPiece.Mover.CalcMove( HexMap, moveAps, false );
				MovingPiece.Mover.HighlightMovementHexes( HexMap );
			}
			if (MovingPiece != null)
			{
				MovingPiece.SelectedForMoving = true;
			}
			foreach (Piece piece in ActivePieces)
			{
				piece.Selected = true;
			}
			
			// Resetting the group spend and each active piece's group-move flag lets IsPlayerDone
			// start a new group activation with nothing counted as moved.
			GroupMoveSpendingAPs = 0;
			foreach (Piece piece in ActivePieces)
			{
				piece.MovedWithGroupMoveThisActivation = false;
			}
			RebuildLOS( null );
			// Counts activations within the turn; TurnSetupState resets it to 1.
			this.ActivationNumberForTurn += 1;
			#endregion second half of OnTransitionCompletedHandler
		}

		/// <summary>
		/// For each player whose moving piece was destroyed, that slot and the move highlights are
		/// cleared and LOS is rebuilt for the active team; the piece is also removed from every
		/// player's active list.
		/// </summary>
		private void DestroyPiece(Piece piece)
		{
			foreach (PlayerContext pcd in this.PlayerContextDict.Values)
			{
				if (pcd.MovingPiece == piece)
				{
					pcd.MovingPiece = null;
					HexMap.MoveSelection.Clear();
					RebuildLOS( this.ActiveTeam );
				}
				pcd.ActivePieces.Remove( piece );
			}
			piece.SelectedForMoving = false;
		}
		#endregion event handlers

		#region methods
		public void LoadContent()
		{

		}

		/// <summary>
		/// Resets turn and activation counters to 1 and lets each player entry prepare itself for a
		/// new game.
		/// </summary>
		public void Clear()
		{
			this.TurnNumber = 1;
			this.ActivationNumberForTurn = 1;
			foreach (PlayerContext pcd in this.PlayerContextDict.Values)
			{
				pcd.PrepareForNewGame();
			}
		}

		public void CreateDataTemplateFiles()
		{
		}

		#endregion
		
		#region properties

		#region turn and team properties
		public int TurnNumber
		{
			get
			{
				return this.m_TurnNumber;
			}
			set
			{
				this.m_TurnNumber = value;
			}
		}

		public int ActivationNumberForTurn { get; set; }

		public TeamName ActiveTeam
		{
			get
			{
				return this.m_ActiveTeam;
			}
			private set
			{
				this.m_ActiveTeam = value;
			}
		}

		public Player ActivePlayer
		{
			get
			{
				return this.m_ActivePlayer;
			}
			// The team is looked up from PlayerManager only for a non-null player, but the
			// controller is told to update in either case.
			set
			{
				this.m_ActivePlayer = value;
				if (this.m_ActivePlayer != null)//only skip this on Context constructor
				{
					this.ActiveTeam = PlayerManager[this.m_ActivePlayer].TeamName;
				}
				GameScene.Controller.UpdatePlayer();
			}
		}
		#endregion turn and team properties

		#region APs
		/// <summary>
		/// Zero when nothing is moving.
		/// </summary>
		public int APs
		{
			get
			{
				if( MovingPiece == null )
					return 0;
				return this.MovingPiece.Mover.GetAPs();
			}
		}

		/// <summary>
		/// Adds modf to the mover and to each carried piece through SetAPs; for example APs 5 and
		/// modf -2 leave 3 on the mover and on each carried piece.
		/// </summary>
		public void ModifyAPsForMover( int modf )
		{
			if( MovingPiece == null )
				return;
			MovingPiece.Mover.SetAPs( MovingPiece.Mover.GetAPs() + modf );
			foreach( Piece piece in MovingPiece.Carrier.GetCarryList() )
			{
				piece.Mover.SetAPs( piece.Mover.GetAPs() + modf );
			}
		}

		public void ModifyAPsForMoverAsExpense( int modf )
		{
			if( MovingPiece == null )
				return;
			ModifyAPsForPieceAsExpense( MovingPiece, modf );
		}

		/// <summary>
		/// Same spread as ModifyAPsForMover, mover plus carried pieces, but through
		/// ModfAPsAsExpense.
		/// </summary>
		public void ModifyAPsForPieceAsExpense( Piece piece, int modf )
		{
			if( piece == null )
				return;
			piece.Mover.ModfAPsAsExpense( modf );
			foreach( Piece piece2 in piece.Carrier.GetCarryList() )
			{
				piece2.Mover.ModfAPsAsExpense( modf );
			}
		}

		/// <summary>
		/// Applies the cap to the mover, its carried pieces, then the other active pieces not
		/// already covered, so each piece is touched once; with mover A carrying B and active
		/// pieces A, B, C, C is the only one handled in the last loop.
		/// </summary>
		public void CapBumpToApsForActivePieces( int modf )
		{
			if( MovingPiece == null )
				return;
			MovingPiece.Mover.CapBumpToAps( modf );
			foreach( Piece piece in MovingPiece.Carrier.GetCarryList() )
			{
				piece.Mover.CapBumpToAps( modf );
			}
			foreach( Piece piece in ActivePieces )
			{
				if( (piece != MovingPiece) && !MovingPiece.Carrier.GetCarryList().Contains( piece ) )
				{
					piece.Mover.CapBumpToAps( modf );
				}
			}
		}

		/// <summary>
		/// Same once-per-piece coverage as CapBumpToApsForActivePieces, using ModfAPsAsExpense.
		/// </summary>
		public void ModifyAPsForActivePiecesAsExpense( int modf )
		{
			if( MovingPiece == null )
				return;
			MovingPiece.Mover.ModfAPsAsExpense( modf );
			foreach( Piece piece in MovingPiece.Carrier.GetCarryList() )
			{
				piece.Mover.ModfAPsAsExpense( modf );
			}
			foreach( Piece piece in ActivePieces )
			{
				if( (piece != MovingPiece) && !MovingPiece.Carrier.GetCarryList().Contains( piece ) )
				{
					piece.Mover.ModfAPsAsExpense( modf );
				}
			}
		}

		public int StartingAPs
		{
			get
			{
				if( MovingPiece == null )
					return 0;
				return MovingPiece.Mover.GetStartingAPs();
			}
		}
		/// <summary>
		/// this is SO badly named!
		/// </summary>
		public bool HasMovingUnitSpentAnyAPs()
		{
			// With no moving piece both sides are 0, so this returns false.
			return ( this.APs < this.StartingAPs );
		}


		/// <summary>
		/// NextRollBonus, NextCapsForInit, GroupMoveSpendingAPs, PassedLastTurn and Caps all read
		/// and write the active player's entry; with no active player the dictionary indexer
		/// throws.
		/// </summary>
		public int NextRollBonus
		{
			get
			{
				return this.PlayerContextDict[this.m_ActivePlayer].NextRollBonus;
			}
			set
			{
				this.PlayerContextDict[this.m_ActivePlayer].NextRollBonus = value;
			}
		}
		public int NextCapsForInit
		{
			get
			{
				return this.PlayerContextDict[this.m_ActivePlayer].NextCapsForInit;
			}
			set
			{
				this.PlayerContextDict[this.m_ActivePlayer].NextCapsForInit = value;
			}
		}
		public int GetNextCapsForInit( Player player )
		{
			return this.PlayerContextDict[player].NextCapsForInit;
		}

		public int GroupMoveSpendingAPs
		{
			get
			{
				return this.PlayerContextDict[this.m_ActivePlayer].GroupMoveSpendingAPs;
			}
			set
			{
				this.PlayerContextDict[this.m_ActivePlayer].GroupMoveSpendingAPs = value;
			}
		}
		#endregion

		#region active pieces and Moving piece
		/// <summary>
		/// Returns a read-only view, or an empty one when no player is active; changes go through
		/// AddActivePiece and ClearActivePieces.
		/// </summary>
		public ReadOnlyCollection<Piece> ActivePieces
		{
			get
			{
				if( this.m_ActivePlayer == null )
					return ( new List<Piece>() ).AsReadOnly();
				return this.PlayerContextDict[this.m_ActivePlayer].ActivePieces.AsReadOnly();
			}
		}

		/// <summary>
		/// Checks every player's active list, not just the active player's.
		/// </summary>
		public bool AnyPlayerHasActive(Piece piece)
		{
			return this.PlayerContextDict.Values.Any( dict => dict.ActivePieces.Contains( piece ) );
		}

		public void ClearActivePieces()
		{
			this.PlayerContextDict[this.m_ActivePlayer].ActivePieces.Clear();
			GameScene.Controller.UpdateAll();
		}
		public void AddActivePiece( Piece piece )
		{
			this.PlayerContextDict[this.m_ActivePlayer].ActivePieces.Add( piece );
			// The SelectUnit notice lets subscribers redraw the piece's selection.
			Piece.Publisher.UpdateItemAndProperty( piece, "SelectUnit" );
		}
		public Piece MovingPiece
		{
			get
			{
				if( this.m_ActivePlayer == null )
					return null;
				return this.PlayerContextDict[this.m_ActivePlayer].MovingPiece;
			}
			// Both the old and new piece get a SelectUnit notice, either may be null, then
			// listeners receive the new piece.
			set
			{
				Piece oldPiece = this.PlayerContextDict[this.m_ActivePlayer].MovingPiece;
				this.PlayerContextDict[this.m_ActivePlayer].MovingPiece = value;
				Piece.Publisher.UpdateItemAndProperty( oldPiece, "SelectUnit" );
				Piece.Publisher.UpdateItemAndProperty( value, "SelectUnit" );

				if( PieceMovingPieceSetting != null )
					PieceMovingPieceSetting( value );
			}
		}
		#endregion

		public bool PassedLastTurn
		{
			get
			{
				return this.PlayerContextDict[this.m_ActivePlayer].PassedLastTurn;
			}
			set
			{
				this.PlayerContextDict[this.m_ActivePlayer].PassedLastTurn = value;
			}
		}

		public OrderMode.Type OrderModeType
		{
			get
			{
				return this.PlayerContextDict[this.m_ActivePlayer].OrderMode.orderMode;
			}
			set
			{
				this.PlayerContextDict[this.m_ActivePlayer].OrderMode.SwitchOrderMode( value );
			}

		}
		
		/// <summary>
		/// Returns null only when the dictionary is missing; a null active player still throws.
		/// </summary>
		public OrderMode OrderMode
		{
			get
			{
				if( this.PlayerContextDict == null )
					return null;
				return this.PlayerContextDict[this.m_ActivePlayer].OrderMode;
			}
		}

		#region COh 2.0 Stuff
		public int Caps
		{
			get
			{
				return this.PlayerContextDict[this.m_ActivePlayer].CohCapsManager.Caps;
			}
			set
			{
				this.PlayerContextDict[this.m_ActivePlayer].CohCapsManager.Caps = value;
			}
		}
		public int GetCaps(Player player)
		{
			return this.PlayerContextDict[player].CohCapsManager.Caps;
		}
		public int SisterCaps
		{
			get
			{
				return this.PlayerContextDict[this.m_ActivePlayer].Sister.Caps;
			}
			set
			{
				this.PlayerContextDict[this.m_ActivePlayer].Sister.Caps = value;
			}
		}

		public PlayerContext GetPlayerContext( Player player )
		{
			return PlayerContextDict[player];
		}
		/// <summary>
		/// Resolves the name through PlayerManager before the dictionary lookup.
		/// </summary>
		public PlayerContext GetPlayerContext( PlayerName playerName )
		{
			Player p = PlayerManager[playerName];
			return PlayerContextDict[p];
		}

		#endregion COh 2.0 Stuff
		#region convenience gameScene accessors

		public PieceManager PieceManager => this.GameScene.PieceManager;
		public GameSceneStateMachine Machine => this.GameScene.GameSceneStateMachine;
		public HexMap HexMap => this.GameScene.HexMap;
		public PlayerManager PlayerManager => this.GameScene.PlayerManager;
		public GameTime GameTime
		{
			get
			{
				if( this.m_GameTime == null )
					return new GameTime();
				return this.m_GameTime;
			}
			set
			{
				this.m_GameTime = value;
			}
		}

		#endregion convenience gameScene accessors
		#endregion

		#region Restore
		/// <summary>
		/// The dictionary is shared, not copied, and each entry is re-pointed at this instance;
		/// m_ActivePlayer is set directly so the ActivePlayer setter's team lookup and controller
		/// update do not run, and ActiveTeam is copied instead.
		/// </summary>
		public void Restore( Context c )
		{
			this.PlayerContextDict = c.PlayerContextDict;
			this.ActivePlayerFinishedUnitActivation = c.ActivePlayerFinishedUnitActivation;
			this.m_ActivePlayer = c.m_ActivePlayer;
			this.ActiveTeam = c.ActiveTeam;
			this.TurnNumber = c.TurnNumber;
			this.ActivationNumberForTurn = c.ActivationNumberForTurn;
			this.m_OptionString = c.m_OptionString;
			foreach (var kvp in this.PlayerContextDict)
			{
				kvp.Value.Restore( this );
			}
		}
		#endregion

		#region methods
		/// <summary>
		/// More than one active piece means a group activation.
		/// </summary>
		public bool IsGroupActivation()
		{
			return ( this.ActivePieces.Count > 1 );
		}

		/// <summary>
		/// With no players this returns true.
		/// </summary>
		public bool DidAllPlayersPass()
		{
			foreach( Player player in this.GameScene.PlayerManager )
			{
				if( !this.PlayerContextDict[player].PassedLastTurn )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The named player's own flag is ignored; for example with three players where only the
		/// named one has not passed, this returns true.
		/// </summary>
		public bool DidAllOtherPlayersPass( PlayerName playerName )
		{
			foreach( Player player in this.GameScene.PlayerManager )
			{
				if( !this.PlayerContextDict[player].PassedLastTurn && ( player.Name != playerName ) )
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Single-piece activations count as done; a group is done once every active piece has
		/// moved with the group move.
		/// </summary>
		public bool IsPlayerDone()
		{
			if( this.IsGroupActivation() )
			{
				foreach( Piece piece in this.ActivePieces )
				{
					if( !piece.MovedWithGroupMoveThisActivation )
					{
						return false;
					}
				}
				return true;
			}
			return true;
		}

		public void RebuildMoveAndLOSForPiece( Piece p )
		{
			if( p == null )
				return;
			// A piece that already moved in this group move gets 0 APs unless it is making a bonus
			// move, so its reach shrinks to nothing.
			int aps = OrderMode.GetAPsAvailable( p );
			if( p.MovedWithGroupMoveThisActivation && !p.Mover.IsMakingBonusMove() )
				aps = 0;
			p.Mover.CalcMove( HexMap, aps, false );
			HexMap.MoveSelection.Clear();
			p.Mover.HighlightMovementHexes( HexMap );
			RebuildLOS( null );
		}
		
		/// <summary>
		/// Reveals every hex, then builds the fog texture using the moving piece's short range,
		/// position and attacker, or zero and null when nothing is moving.
		/// </summary>
		public void RebuildLOSSeeAll()
		{
			GameScene.LineOfSight.SeeAll( HexMap );
			Terrain terrain = GameScene.Terrain;
			LineOfSight lineOfSight = GameScene.LineOfSight;
			MapSelect moveSelection = HexMap.MoveSelection;
			int range = (MovingPiece != null) ? MovingPiece.Attacker.ShortRange() : 0;
			MapCoord? mapCoord = (MovingPiece == null) ? (MapCoord?)null : MovingPiece.MapPos;
			IPieceAttacker attacker = MovingPiece != null ? MovingPiece.Attacker : null;
			terrain.BuildFowTexture(lineOfSight, moveSelection, range, mapCoord, attacker);
			GameScene.GameWorld.BillboardManagerManager.RefreshAll( GameScene.LineOfSight );
		}

		public void RebuildLOS( TeamName? teamName = null )
		{

			// Remote human players get full shading, as if all pieces were visible.
			if (ActivePlayer != null && this.ActivePlayer.IsHuman && ! this.ActivePlayer.IsLocal)//if human, fill shading as if all pieces are visible
				this.GameScene.Terrain.ClearPerfectShading();
			this.GameScene.LineOfSight.Clear();
			this.GameScene.LineOfSight.ClearHumanVisible();
			// LOS has been cleared above, so with no active player the result is an empty sight
			// map.
			if (ActivePlayer == null)//only skip this on Context constructor
				return;
			if (MovingPiece != null)
			{
				MovingPiece.Attacker.FindTargets( this );
			}

			// A null argument means the active player's own team.
			TeamName teamNameToUse = teamName ?? ActivePlayer.TeamName;
			foreach (Piece piece in PieceManager)
			{
				TeamName owningTeamTeam = piece.TeamName;

				if (owningTeamTeam == teamNameToUse)
				{
					Func<MapCoord, bool> considerOnlyWithin = null;
					// A piece in close combat only considers its own hex.
					if (CohAttacker.IsInCloseCombat( piece, this ))
					{
						 considerOnlyWithin = coord => coord == piece.MapPos;
					}
					
					this.GameScene.LineOfSight.Build( this,
						PlayerManager[piece.PlayerName].HasHumanVisibleSight( ActivePlayer ),
						piece.MapPos,
						MovingPiece != null && MovingPiece == piece ? piece.Attacker : null,
						ActivePieces.Contains( piece ),
						false, considerOnlyWithin);
					piece.Hider.RevealEnemiesForThisPiece( this );
				}
			}
			//if human, safe to use aLOS except at the fow level
			if (ActivePlayer.IsHuman)
			{
				//if a local human player, run the formality of rebuilding which will be a NoOp
				if (this.ActivePlayer.IsLocal)
				{
					// Without fog of war, every hex visible to anyone is marked visible.
					if (!GameScene.OptionManager.FogOfWar)//only if not FOW
						this.GameScene.LineOfSight.SeeAllVisibleOnly( this.HexMap );
					foreach (Piece piece in PieceManager)
					{
						// Visible when GodMode.AISpy is on, when the hex is human-visible and the
						// piece is not hidden, when its owner shares sight with the active player,
						// or when fog is off and the piece is not hidden.
						piece.HumanVisible = ZalteVan.Application.GodMode.AISpy || (
							   (this.GameScene.LineOfSight.IsHumanVisible( piece.MapPos ) && !piece.Hider.Hidden) ||
							   PlayerManager[piece.PlayerName].HasHumanVisibleSight( ActivePlayer )
							   || (!GameScene.OptionManager.FogOfWar && !piece.Hider.Hidden)
							   );
					}
					//because this routine is only called by a Local Human, run the terrain FOW
					this.GameScene.Terrain.BuildFowTexture( this.GameScene.LineOfSight, this.HexMap.MoveSelection, MovingPiece != null ? MovingPiece.Attacker.ShortRange() : 0, MovingPiece != null ? MovingPiece.MapPos : (MapCoord?)null, MovingPiece != null ? MovingPiece.Attacker : null );
				}
				// Billboards are refreshed for any human player, local or remote.
				this.GameScene.GameWorld.BillboardManagerManager.RefreshAll( this.GameScene.LineOfSight );

			}
			//AIs and local humans
			if (RebuildLosHandler != null)
				RebuildLosHandler();
		}


		/// <summary>
		/// With a piece, its move is cleared and its highlights and enemy reveals redone; without
		/// one, the move highlights are cleared; LOS is rebuilt either way.
		/// </summary>
		public void ClearMoveAndRebuildLOS( Piece p )
		{
			if( p != null )
			{
				p.Mover.Clear();
				p.Mover.HighlightMovementHexes( this.HexMap );
				p.Hider.RevealEnemiesForThisPiece( this );
			}
			else
			{
				this.HexMap.MoveSelection.Clear();
			}
			this.RebuildLOS( null );
		}
		#endregion
		#region IOptionStringStoreSpot
		/// <summary>
		/// Explicit interface member backed by m_OptionString, which Restore also copies.
		/// </summary>
		string IOptionStringStorageSpot.OptionString { get { return m_OptionString; } set { m_OptionString = value; } }
		#endregion

	}
}
