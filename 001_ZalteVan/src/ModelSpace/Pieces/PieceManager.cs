/*
 * Keeps the game's list of pieces and runs per-frame update, model loading, 3D drawing, shadow
 * drawing and on-screen labels over that list. Pieces come in through AddPiece, which renames
 * duplicates and raises PieceAddingHandler, or through RestoreFrom, which reattaches prototype
 * data. They leave through a mark-then-remove pass that raises PieceDyingHandler for each one.
 * LoadModels reads its scene from the context stored by InitLoadModelsContext, so that call must
 * come first. DrawAps projects AP, name and kill labels above pieces, and kill counts are cached
 * while DrawKills is on.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ViewSpace.Drawers;
using ZalteVan.ModelSpace.Players;
using System.Collections.ObjectModel;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.Application;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using System.Globalization;
using ZalteVan.ModelSpace.History;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.Properties;
using System.Linq;

namespace ZalteVan.ModelSpace.Pieces
{
	[Serializable]
// ReSharper disable once InconsistentNaming
	public class PieceManager
	{
		//
		// Events and object across which listener types must be defined
		//
		#region Events
		public delegate void PieceDying(Piece piece);
		/// <summary>
		/// Static, so every PieceManager instance raises it, and a listener stays attached until it
		/// unsubscribes.
		/// </summary>
		public static event PieceDying PieceDyingHandler;
		public delegate void PieceAdding(Piece piece);
		public static event PieceAdding PieceAddingHandler;
		#endregion
		//
		// Private data
		//
		private const string NumberFormat = " - #";
		/// <summary>
		/// The owned piece list; RestoreFrom swaps in a caller's list as is, without copying it.
		/// </summary>
		protected List<Piece> m_PieceList;
		/// <summary>
		/// Pieces queued by MarkForRemoval until RemoveMarkedPieces runs, so callers can mark
		/// pieces while iterating m_PieceList.
		/// </summary>
		private readonly List<Piece> RemovalList;
		/// <summary>
		/// Not serialized, so after binary deserialization it is false (the constructor is not run)
		/// and Draw and DrawAps do nothing until it is set again.
		/// </summary>
		[NonSerialized] private bool m_AreDrawingPieces; // Not serialized
		private bool m_SuppressDrawAps = false;
		private ZalteVan.ModelSpace.ContextSpace.Context LoadModelsContext;
		protected bool m_drawKills;
		/// <summary>
		/// Cached kill count per piece, non-null only while DrawKills is true.
		/// </summary>
		private System.Collections.Generic.Dictionary<Piece,int> KillDict;
		//
		// ACCESSORS
		//

		// Propped public  data
		public ReadOnlyCollection<Piece> PieceList { get { return m_PieceList.AsReadOnly(); } }

		public bool AllPiecesVisible { get; set;  }
		public bool DrawNames { get; set; }
		public bool AreDrawingPieces
		{
			get { return m_AreDrawingPieces; }
			set { m_AreDrawingPieces = value;}
		}

		public bool SuppressDrawAps
		{
			get { return m_SuppressDrawAps; }
			set { m_SuppressDrawAps = value; }
		}
		//
		// Constants
		//
		
		private readonly WorldCoord TagOffset = new WorldCoord(0, 2.0f, 0);
		/// <summary>
		/// Orange used for AP text and for the highlighted or moving piece's name.
		/// </summary>
		private readonly Color ApColor = new Color((byte)255, (byte)168, (byte)0);
		//
		// CONSTRUCTORS
		//
		public PieceManager()
		{
			m_PieceList = new List<Piece>();
			RemovalList = new List<Piece>();
			SuppressDrawAps = false;
			AreDrawingPieces = true;
		}

		public void InitLoadModelsContext(ZalteVan.ModelSpace.ContextSpace.Context context)
		{
			LoadModelsContext = context;
		}

		/// <summary>
		/// When 2D counters are in use, the ModelManager service is cleared before models are
		/// reloaded for each piece. Stacked pieces are spread side by side once, after every piece
		/// has its models.
		/// </summary>
		public void LoadModels()
		{
			if (OptionManager.Instance.IsUsing2DCounters())
			{
				ZalteVan.ViewSpace.Models3d.ModelManager man = LoadModelsContext.GameScene.ZalteVan.Services.GetService(typeof(ZalteVan.ViewSpace.Models3d.ModelManager)) as ZalteVan.ViewSpace.Models3d.ModelManager;
				if (man != null) man.Clear();
			}
			foreach (Piece pc in PieceList)
			{
				PiecePrototype.LoadModels(pc);
				pc.PlaceFlavorPieces();
			}

			// Runs after the loop, so the spreading works with every piece's model already loaded.
			LoadModelsContext.GameScene.PieceDrawer.SpreadPiecePositionsForStackingSideBySide(LoadModelsContext.GameScene.Terrain, this, LoadModelsContext.GameScene.HexMap.Measure );
		}

		public void Clear()
		{
			m_PieceList.Clear();
			// Turning kills off also drops the cached KillDict.
			DrawKills = false;
		}

		/// <summary>
		/// The position is set before the piece joins the list. Duplicate names across the whole
		/// list are then renumbered, before listeners are told, so they see the final name.
		/// </summary>
		public void AddPiece(Piece pc, MapCoord hexMapPos)
		{
			pc.MapPos = hexMapPos;
			m_PieceList.Add(pc);
			MakeUnitNamesUnique(m_PieceList.Cast<INamed>().ToList());
			if (PieceAddingHandler != null) PieceAddingHandler(pc);
		}
		public void Replace(Piece toReplace, Piece withPiece)
		{
			m_PieceList.Remove(toReplace);
			m_PieceList.Add(withPiece);
		}


		/// <summary>
		/// Shallow copy: the list is new but holds the same Piece objects, which suits a snapshot
		/// later given back to RestoreFrom.
		/// </summary>
		public List<Piece> GetPieceListCopy()
		{
			return new List<Piece>(m_PieceList);
		}

		/// <summary>
		/// Takes ownership of the passed list. Pieces not flagged to keep their saved custom
		/// properties get certain values back from their prototype, and then every piece gets its
		/// unserialized data from a fresh prototype.
		/// </summary>
		public void RestoreFrom(List<Piece> list)
		{
			m_PieceList = list;
			foreach (Piece pc in m_PieceList)
			{
				if (!pc.UseCustomPropertiesSavedInScenario)
				{
					pc.CopyCertainPropertiesFromPrototype();
				}
			}
			AssignModelsToPieces();
		}

		public IEnumerator<Piece> GetEnumerator()
		{
			return m_PieceList.GetEnumerator();
		}

		public IEnumerable<Piece> GetEnumerable()
		{
			return m_PieceList;
		}

		/// <summary>
		/// These queries are deferred: the filter runs on enumeration, against the list object that
		/// m_PieceList held when the method was called.
		/// </summary>
		public IEnumerable<Piece> GetPiecesOnTeam(TeamName teamName)
		{
			IEnumerable<Piece> ret = from p in m_PieceList where p.TeamName == teamName select p;
			return ret;
		}

		public IEnumerable<Piece> GetPiecesOfPlayer(PlayerName playerName)
		{
			IEnumerable<Piece> ret = from p in m_PieceList where p.PlayerName == playerName select p;
			return ret;
		}

		public IEnumerable<Piece> GetEnemyPieces(TeamName teamName)
		{
			IEnumerable<Piece> ret = from p in m_PieceList where p.TeamName != teamName select p;
			return ret;
		}

		public IEnumerable<Piece> GetPieces(Predicate<Piece> criteria)
		{
			IEnumerable<Piece> ret = from p in m_PieceList where criteria(p) select p;
			return ret;
		}

		public bool Any(Func<Piece, bool> criteria)
		{
			return PieceList.Any(criteria);
		}
		
		/// <summary>
		/// Removes one piece at once, but also flushes anything else already marked.
		/// </summary>
		public void RemovePiece(Piece pc)
		{
			MarkForRemoval(pc);
			RemoveMarkedPieces();
		}

		public void MarkForRemoval(Piece pc)
		{
			RemovalList.Add(pc);
		}

		/// <summary>
		/// For each marked piece, in order: listeners are told, the piece prepares to die, then it
		/// leaves the list. The queue is emptied afterwards.
		/// </summary>
		public void RemoveMarkedPieces()
		{
			foreach (Piece pc in RemovalList)
			{
				if (PieceDyingHandler != null) PieceDyingHandler(pc);
				pc.PrepareToDie();
				m_PieceList.Remove(pc);
			}
			RemovalList.Clear();
		}

		/// <summary>
		/// Builds a throwaway prototype piece per MasterName only to copy its unserialized state
		/// into the restored piece.
		/// </summary>
		private void AssignModelsToPieces()
		{
			Piece prototypePiece;
			foreach (Piece pc in m_PieceList)
			{
				prototypePiece = PiecePrototype.MakePiece(pc.MasterName);
				pc.InitializeUnserializedFromPrototype(prototypePiece);
			}
		}

		/// <summary>
		/// Renames across the given lists together with the current pieces, so new items cannot
		/// clash with existing piece names.
		/// </summary>
		public void MakeUnitNamesUniqueWithPieceList(params List<INamed>[] addLists)
		{
			List<List<INamed>> NewLists = addLists.ToList();
			NewLists.Add(m_PieceList.Cast<INamed>().ToList());
			MakeUnitNamesUnique(NewLists.ToArray());
		}

		/// <summary>
		/// Every item is compared against all others, null lists are skipped, and whenever a clash
		/// is found the item being checked is renamed to its base name plus " - #" and a rising
		/// suffix. The scan then repeats until that item clashes with nothing. Example with three
		/// "Rifle": the first becomes "Rifle - #1". The second becomes "Rifle - #1", clashes, and
		/// becomes "Rifle - #2". The third then matches nothing and stays "Rifle".
		/// </summary>
		public static void MakeUnitNamesUnique(params List<INamed>[] addLists)
		{
			List<INamed> NamedList = new List<INamed>();
			foreach (List<INamed> lst in addLists)
			{
				if (lst != null)
				{
					NamedList.AddRange(lst);
				}
			}
			foreach (INamed nmd in NamedList)
			{
				int suffixNumber = 1;
				bool CheckAgain;
				do
				{
					CheckAgain = false;
					foreach (INamed nd in NamedList)
					{
						if (nmd != nd && nmd.GetName() == nd.GetName())
						{
							// Splitting on the suffix marker drops any earlier " - #n", so
							// renumbering starts from the base name.
							string[] brokenName = nmd.GetName().Split(new string[] { NumberFormat }, StringSplitOptions.None);
							string newName = string.Copy(brokenName[0] + NumberFormat + suffixNumber);
							nmd.ChangeName(newName);
							suffixNumber++;
							CheckAgain = true;
						}
					}
				} while (CheckAgain);
			}
		}
		
		

		/// <summary>
		/// Updates every piece in list order, with no filter or visibility check.
		/// </summary>
		public virtual void Update(GameTime gameTime, ZalteVan.ModelSpace.ContextSpace.Context context)
		{
			foreach (Piece pc in m_PieceList)
			{
				pc.Update(gameTime, context);
			}
		}
		public delegate bool PieceFiltering(Piece piece);

		/// <summary>
		/// With no device, no chits are drawn, but every piece's own Draw still runs, unfiltered.
		/// </summary>
		public virtual void Draw(GameTime gameTime, LineOfSight los, PieceDrawer drawer, Vector3 skyLightDirection,
			GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, PieceFiltering filter, Piece highlightPiece, FlyCamera flyCamera, PlayerManager playerManager)
		{
			if (!AreDrawingPieces) return;

			if (device != null)
			{
				// Source colour is added in full and the destination is scaled by one minus source
				// alpha; alpha testing is switched on with reference 128.
				device.RenderState.SourceBlend = Blend.One;
				device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
				device.RenderState.AlphaTestEnable = true;
				device.RenderState.ReferenceAlpha = 128;

				foreach (Piece pc in m_PieceList.Where(x => filter == null || filter(x)))
				{
					// Hidden pieces are skipped unless AllPiecesVisible is set.
					if (!(pc.HumanVisible || AllPiecesVisible)) continue;
					CohPiece cp = pc as CohPiece;
					TerrainMoveType ttype = cp.Mover.GetTerrainMoveType();
					Texture2D ctx = PiecePrototype.GetChitImage(cp.MasterName);
				    // When the piece has hidden damage and its owner is not a local human, the
				    // chit shows stats reduced by the summed damage. For example, FireCost 3 with
				    // damage totalling 1 shows 2.
				    bool asAI = cp.GetDamage() != null && cp.HiddenDamage && !playerManager[cp.PlayerName].IsHumanAndLocal;
                    ChitNumbers chitNumbers = new ChitNumbers(
                        ctx, 
                        cp.FireCost - (asAI ? cp.SumDamage(x => x.FireCost) : 0),
                        cp.MoveCost - (asAI ? cp.SumDamage(x => x.MoveCost) : 0),
                        cp.Attack - (asAI ? cp.SumDamage(x => x.Attack) : 0),
                        cp.AttackVsArmor - (asAI ? cp.SumDamage(x => x.AttackVsArmor) : 0),
                        cp.FlankDefense - (asAI ? cp.SumDamage(x => x.FlankDefense) : 0),
                        cp.FrontDefense - (asAI ? cp.SumDamage(x => x.FrontDefense) : 0),
                        cp.Range - (asAI ? cp.SumDamage(x => x.Range) : 0),
                        PieceChit.Colors.Black,
						((ttype == TerrainMoveType.TankTerrain) ? PieceChit.Colors.Yellow : (ttype == TerrainMoveType.InfantryTerrain ? PieceChit.Colors.Transparent : PieceChit.Colors.Yellow)),
                        PieceChit.Colors.Red,
                        PieceChit.Colors.Blue,
                        PieceChit.Colors.White,
                        cp.FrontDefenseIsArmored > 0
                            ? PieceChit.Colors.Yellow
                            : PieceChit.Colors.Transparent,
                        PieceChit.Colors.Yellow)
                        {
                            LowerRightABkgTexture = cp.FlankDefenseIsArmored > 0 ? PieceChit.BlueSquare : PieceChit.RedSquare,
                            UpperLeftBkgTexture = cp.Turret > 0 ? PieceChit.WhiteCircle : null ,
                            LowerLeftABkgTexture = cp.CCModf < 0 ? PieceChit.WhiteSquare : null,
                            LowerLeftBBkgTexture = cp.CCModf < 0 ? PieceChit.WhiteSquare : null
                        };

                        // The final argument is true once the piece has no APs left.
                        ZalteVan.ViewSpace.Drawers.PieceDrawer.Draw(gameTime, fpsCam, device,
						pc.Carrier, pc.Hider, pc.Animator, pc.PieceDecalWearer, pc, pc.FlyPiece, pc.WorldMatrix,
						new PieceDrawOptions(pc.MovedWithGroupMoveThisActivation, pc.SelectedForMoving, pc.Selected, pc.InvalidSelection),
						pc.FlavorHolder.FlavorModelList, skyLightDirection, pc == highlightPiece,
						chitNumbers, cp.Mover.GetAPs() <= 0);
				}
			}
			// Each piece's own drawing runs after the chit pass, for every piece whether or not it
			// is filtered or visible.
			foreach (Piece pc in m_PieceList)
			{
				pc.Draw(gameTime, fpsCam, flyCamera);
			}
			
		}
		
		
		/// <summary>
		/// Draws labels in screen space inside one SpriteBatch Begin/End pair. Nothing is drawn
		/// while pieces are hidden, AP drawing is suppressed, or the free camera is on.
		/// </summary>
		public void DrawAps(GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, ZalteVan.ModelSpace.ContextSpace.Context context, Piece highlightName)
		{
			if (!AreDrawingPieces) return;
			if (SuppressDrawAps) return;
			if (GodMode.FreeCamera ) return;
			spriteBatch.Begin();

			Vector3 screenPosition;
			
			Vector2 stringScreenPosition;
			Vector2 textSize;
			
			bool highlighted;
			string unitMsg;

			foreach (Piece pc in m_PieceList)
			{
				// A name is shown for a visible piece when all names are on, or for the
				// highlighted piece alone.
				highlighted = pc.HumanVisible && (DrawNames || pc == highlightName);
				
				// Let Ai Spy see marked pieces
				if (!DrawKills && pc.HumanVisible && (context.ActivePlayer != null &&
					context.PlayerManager[pc.PlayerName].IsHumanAndLocal &&
					pc.PlayerName == context.ActivePlayer.Name || (AllPiecesVisible || GodMode.AISpy)))
				{
					unitMsg = "";
					// Projects the point 2 units above the piece's world position to screen
					// coordinates.
					screenPosition = device.Viewport.Project(Vector3.Zero, fpsCam.ProjectionMatrix, fpsCam.ViewMatrix, Matrix.CreateTranslation(pc.WorldPos + TagOffset));
					stringScreenPosition.X = screenPosition.X;
					stringScreenPosition.Y = screenPosition.Y;

					
					// Classic mode labels spent pieces "0" (or "CAP" in a CAP order), and labels
					// active pieces by bonus moves, order mode or remaining APs.
					if (OptionManager.Instance.ClassicAps() && context.OrderMode != null) // Classic AP circles and message display
					{
						if (pc.Mover.GetAPs() <= 0) // No more APs
						{
							if (context.OrderMode.orderMode == OrderMode.Type.CAP && context.ActivePieces.Contains(pc))
							{
								DrawUnitString(spriteBatch, "CAP", stringScreenPosition);
							}
							else
							{
								DrawUnitString(spriteBatch, "0", stringScreenPosition);
							}
						}
						else if (context.ActivePieces.Contains(pc) )
						{
							if (pc.Mover.IsMakingBonusMove())
							{
								unitMsg = Resources.PieceManager_DrawAps_Bonus__ + pc.Mover.BonusMovesRemaining();
							}
							else if (context.OrderMode.orderMode == OrderMode.Type.Command)
							{
								DrawUnitString(spriteBatch, Resources.PieceManager_DrawAps_COMMAND, stringScreenPosition);
							}
							else if (context.OrderMode.orderMode == OrderMode.Type.CAP)
							{
								DrawUnitString(spriteBatch, "CAP", stringScreenPosition);
							}
							else if (context.OrderMode.orderMode == OrderMode.Type.SpendCard)
							{
								DrawUnitString(spriteBatch, Resources.PieceManager_DrawAps_SPECIAL, stringScreenPosition);
							}
							else if (pc.Mover.GetAPs() > 0)
							{
								unitMsg = (pc.Mover.GetAPs()).ToString();
							}
							DrawUnitString(spriteBatch, unitMsg, stringScreenPosition);
						}
					}
					else
					{
						if (pc.Mover.IsMakingBonusMove())
						{
							unitMsg = Resources.PieceManager_DrawAps_Bonus__ + pc.Mover.BonusMovesRemaining();
						}
						else if (pc.Mover.GetAPs() > 0)
						{
							unitMsg = (pc.Mover.GetAPs()).ToString();
						}
						DrawUnitString(spriteBatch, unitMsg, stringScreenPosition);
					}
				}

				if (highlighted)
				{
					screenPosition = device.Viewport.Project(Vector3.Zero, fpsCam.ProjectionMatrix, fpsCam.ViewMatrix, Matrix.CreateTranslation(pc.WorldPos + TagOffset));
					string name = pc.GetAbbr();
					stringScreenPosition.X = screenPosition.X;
					stringScreenPosition.Y = screenPosition.Y;
					// Centres the name on the projected point and lifts it 40 pixels, above the AP
					// text, which is lifted 20.
					textSize = FontManager.SmallSimple.MeasureString(name) * 0.5f;
					stringScreenPosition.X = (int)(stringScreenPosition.X - textSize.X);
					stringScreenPosition.Y = (int)(stringScreenPosition.Y - textSize.Y) - 40;
					spriteBatch.DrawStringOutline(FontManager.SmallSimple, name, stringScreenPosition,
						pc == highlightName ? ApColor : pc == context.MovingPiece ? ApColor : context.PlayerManager[pc.PlayerName].Color, new Color((byte)0, (byte)0, (byte)0, (byte)128));
				}
				
				if (DrawKills)
				{
					screenPosition = device.Viewport.Project(Vector3.Zero, fpsCam.ProjectionMatrix, fpsCam.ViewMatrix, Matrix.CreateTranslation(pc.WorldPos + TagOffset));
					int kills;
					// Pieces added after kills were turned on are counted here on first sight and
					// cached.
					if (!KillDict.TryGetValue(pc, out kills))
					{
						kills = CombatStats.Instance.GetKillData().Count(kd => kd.KillingName == pc.UnitName);
						KillDict[pc] = kills;
					}
					string killMsg = string.Format(Resources.PieceManager_DrawAps_Kills___0_, kills.ToString(CultureInfo.InvariantCulture));
					stringScreenPosition.X = screenPosition.X;
					stringScreenPosition.Y = screenPosition.Y;
					textSize = FontManager.SmallSimple.MeasureString(killMsg) * 0.5f;
					spriteBatch.DrawStringOutline(FontManager.SmallSimple, killMsg, stringScreenPosition,
						pc == highlightName ? ApColor : pc == context.MovingPiece ? ApColor : context.PlayerManager[pc.PlayerName].Color, new Color((byte)0, (byte)0, (byte)0, (byte)128));
				}
			}
			spriteBatch.End();
		}

		/// <summary>
		/// Turning this on counts, for each current piece, the kill records whose KillingName
		/// equals its UnitName; turning it off sets KillDict to null.
		/// </summary>
		public bool DrawKills
		{
			get
			{
				return m_drawKills;
			}
			set
			{
				m_drawKills = value;
				if (m_drawKills)
				{
					KillDict = new System.Collections.Generic.Dictionary<Piece, int>();
					int numKilled;
					foreach (Piece p in PieceList)
					{
						System.Collections.Generic.List<KillData> killList = CombatStats.Instance.GetKillData();
						numKilled = killList.Count(kd => kd.KillingName == p.UnitName);
						KillDict[p] = numKilled;
					}
				}
				else
				{
					KillDict = null;
				}
			}
		}
		/// <summary>
		/// Centres the text on the point, truncates it to whole pixels and lifts it 20 pixels. For
		/// example, text measuring 30 by 12 at (100, 200) gives half-size 15 by 6 and lands at (85,
		/// 174).
		/// </summary>
		private void DrawUnitString(SpriteBatch spriteBatch, string unitMsg, Vector2 textPosition)
		{
			Vector2 textSize = FontManager.Numbers.MeasureString(unitMsg) * 0.5f;
			textPosition.X = (int)(textPosition.X - textSize.X);
			textPosition.Y = (int)(textPosition.Y - textSize.Y) - 20;
			spriteBatch.DrawStringOutline(FontManager.Numbers, unitMsg, textPosition, ApColor, Color.Black);
		}

		/// <summary>
		/// Casts shadows for every piece, with no visibility or filter check.
		/// </summary>
		public void DrawShadows(GameTime gameTime, PieceDrawer drawer, Vector3 skyLightDirection,
			Terrain.ShadowCaster shadowCaster, GraphicsDevice device, QuakeCamera fpsCam)
		{
			foreach (Piece pc in m_PieceList)
			{
				drawer.DrawShadows(gameTime, fpsCam, device, pc.Carrier, pc.Hider,
				pc.FlyPiece,
				pc.WorldMatrix, pc.FlavorHolder.FlavorModelList,
				skyLightDirection, shadowCaster);
			}
		}

		/// <summary>
		/// Returns the first piece whose UnitName matches, or null if none does.
		/// </summary>
		public Piece Find(string name)
		{
			return m_PieceList.FirstOrDefault(x => x.UnitName == name);
		}
	}
}
