/*
 * Defines the base game piece. It keeps a hex map position and a facing held in 0..5, and whenever
 * either changes it asks a shared static PieceDrawer to rebuild the cached world matrix used for
 * drawing, flavor models and sound position. Behavior is delegated to swappable component objects
 * (mover, carrier, attacker, hider, animator, decal wearer, flavor holder) that other code
 * assigns. SetPieceDrawer must run before MapPos, WorldPos or a changed Face is set, because those
 * setters call the drawer directly. Static events report map moves and finished slides, and a
 * static UIPublisher reports visibility changes and destruction; pieces are saved and loaded as
 * per-piece XML files named after MasterName.
 */
namespace ZalteVan.ModelSpace.Pieces;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using global::ZalteVan.ViewSpace;
using global::ZalteVan.ViewSpace.Cameras;
using global::ZalteVan.ViewSpace.Decals;
using global::ZalteVan.ViewSpace.Drawers;
using global::ZalteVan.ViewSpace.Models3d.Animators;
using global::ZalteVan.ModelSpace.AI;
using global::ZalteVan.ModelSpace.ContextSpace;
using global::ZalteVan.ModelSpace.Map;
using global::ZalteVan.ModelSpace.Map.Coordinates;
using global::ZalteVan.ModelSpace.Map.TerrainStuff;
using global::ZalteVan.ModelSpace.Players;
using global::ZalteVan.DORVADEX.Patterns.IPrototype;
using global::ZalteVan.Controllers.Reports.Observers;
using global::ZalteVan.DORVADEX.PublisherAndSubscriber;




/// <summary>
/// Base piece: Hp, MaxHp, the Is* flags and the entrenchment properties are virtual, and default
/// here to one hit point out of one and to false.
/// </summary>
[Serializable]
[DebuggerDisplay("Name = {UnitName}")]
public class Piece : IncludePiece, IPrototype<Piece>, IFlavorPieceParent, ISpaceSounder, INamed
{



#region fields

   /// <summary>
   /// Key used for image file names through the locationString format, for XML file names, for
   /// abbreviation lookup and, after ReadXml, as the source of UnitName.
   /// </summary>
   public string MasterName;

   /// <summary>
   /// GetName falls back to this when DisplayName is null, and GetCommandId returns it as is.
   /// </summary>
   public string? UnitName;
   public string? DisplayName;

   public string? Abbr;

   public PlayerName PlayerName;
   public TeamName TeamName;

   public string? GroupName;

   /// <summary>
   /// Returned by ISpaceSounder.GetSoundBankName.
   /// </summary>
   public string? SoundBankName;

   public float PointCost;

   public bool UseCustomPropertiesSavedInScenario;

   /// <summary>
   /// Not serialized; filled at run time by LoadMugshot.
   /// </summary>
   [NonSerialized]
   [XmlIgnore]
   public Texture2D MugshotImage;

   /// <summary>
   /// Not serialized; filled at run time by LoadChitImage.
   /// </summary>
   [NonSerialized]
   [XmlIgnore]
   public Texture2D ChitImage;


   public string ModelName;

   /// <summary>
   /// The two selection flags are coupled through the Selected and SelectedForMoving setters, so
   /// change them through the properties to keep that rule.
   /// </summary>
   bool m_Selected;

   bool m_SelectedForMoving;

   bool m_InvalidSelection;

   /// <summary>
   /// Not serialized; the FlyPiece getter recreates it on first access after binary
   /// deserialization.
   /// </summary>
   [NonSerialized]
   FlyPiece m_FlyPiece;

   /// <summary>
   /// Raised synchronously at the end of every MapPos set, after the world position and matrix have
   /// been recomputed.
   /// </summary>
   static public event PieceHappening PieceMapPosChangingHandler;

   /// <summary>
   /// Raised by OnPieceDoneFlying, which is hooked to the FlyPiece finish event only once
   /// InitializeEvents has been called.
   /// </summary>
   static public event PieceHappening PieceDoneFlyingHandler;


   /// <summary>
   /// Change it through HumanVisible so that publisher subscribers are told.
   /// </summary>
   [NonSerialized]
   bool m_HumanVisible;

   public bool IsSosPiece { get; set; }

   public bool MovedWithGroupMoveThisActivation;

#endregion fields
#region properties

   /// <summary>
   /// For example, a MasterName of "Rifle_Squad" reads as "Rifle Squad".
   /// </summary>
   public string ReadableMasterName => this.MasterName.Replace("_", " ");


   /// <summary>
   /// A null filename is built by formatting locationString with MasterName as {0}; for example
   /// "Images/{0}.png" with MasterName Rifle_Squad gives "Images/Rifle_Squad.png". Each call loads
   /// a new texture on the given device and replaces the stored reference.
   /// </summary>
   public void LoadMugshot(string filename, GraphicsDevice device, string locationString)
   {
      if (filename == null)
      {
         filename = string.Format(locationString, this.MasterName);
      }

      this.MugshotImage = (Texture2D)Texture.FromFile(device, filename);
   }

   /// <summary>
   /// Uses the same filename rule as LoadMugshot, storing the result in ChitImage.
   /// </summary>
   public void LoadChitImage(string filename, GraphicsDevice device, string locationString)
   {
      if (filename == null)
      {
         filename = string.Format(locationString, this.MasterName);
      }

      this.ChitImage = (Texture2D)Texture.FromFile(device, filename);
   }
   /// <summary>
   /// With both defaults at 1, IsUndamaged is true unless a subclass overrides Hp or MaxHp.
   /// </summary>
   public virtual int Hp() => 1;

   public virtual int MaxHp() => 1;

   /// <summary>
   /// Does nothing in the base piece.
   /// </summary>
   public virtual void HealDamage()
   {
   }
   public virtual bool IsUndamaged() => this.Hp() == this.MaxHp();

   public virtual bool HastyDefense { get; set; }

   public virtual int ImmobilizedTurns { get; set; }

   public virtual bool MovedUncautiously { get; set; }

   public virtual bool InTrench { get; set; }

   public virtual bool InGunPit { get; set; }

   public virtual bool InBunker { get; set; }

   /// <summary>
   /// True while any of the three positions is set; ExitEverything clears all three through the
   /// virtual setters.
   /// </summary>
   public virtual bool InSomething => this.InTrench || this.InGunPit || this.InBunker;

   public virtual void ExitEverything()
   {
      this.InTrench = false;

      this.InGunPit = false;

      this.InBunker = false;
   }

   public virtual bool IsVehicle => false;

   public virtual bool IsGun => false;

   public virtual bool IsSquad => false;

   public virtual bool IsMortar => false;


   /// <summary>
   /// Clearing Selected also clears SelectedForMoving, so a piece is never marked for moving while
   /// unselected.
   /// </summary>
   public bool Selected
   {
      get { return this.m_Selected; }
      set
      {
         this.m_Selected = value;
         if (value == false)
         {
            this.m_SelectedForMoving = false;
         }
      }
   }

   /// <summary>
   /// Setting this true also sets Selected; setting it false leaves Selected unchanged.
   /// </summary>
   public bool SelectedForMoving
   {
      get { return this.m_SelectedForMoving; }
      set
      {
         this.m_SelectedForMoving = value;
         if (value == true)
         {
            this.Selected = true;
         }
      }
   }

   public bool InvalidSelection
   {
      get { return this.m_InvalidSelection; }
      set { this.m_InvalidSelection = value; }
   }

   [XmlIgnore]
   public FlyPiece FlyPiece
   {
      get
      {
         // Creates the FlyPiece on first read; the assignment inside ?? stores it and returns it
         // in one expression.
         return this.m_FlyPiece ?? (this.m_FlyPiece = new FlyPiece());
      }
   }

   [XmlIgnore]
   public bool HumanVisible
   {
      get { return this.m_HumanVisible; }
      set
      {
         this.m_HumanVisible = value;
         // The value is stored before publishing, so subscribers that read HumanVisible see the
         // new value.
         Piece.Publisher.UpdateItemAndProperty(this, "HumanVisible");

      }
   }

#endregion Properties
#region methods


   /// <summary>
   /// One drawer serves every piece, and it must be set before any position or facing change
   /// because those setters call it without a null check.
   /// </summary>
   static public void SetPieceDrawer(PieceDrawer d)
   {
      _pieceDrawer = d;
   }



#endregion methods
#region constructors

   [Serializable]
   public delegate void PieceHappening(Piece piece);

   [XmlIgnore]
   public ScriptListForPiece? ScriptList { get; set; }

   public string? ScriptListFilename { get; set; }

   /// <summary>
   /// Chains to the full constructor with no names, no model and a default MapCoord.
   /// </summary>
   protected Piece() : this(null, null, null, new MapCoord())
   {
   }

   protected Piece(string? masterName) : this(masterName, null, null, new MapCoord())
   {
   }

   /// <summary>
   /// Factory used for prototypes; the result has no behavior components set.
   /// </summary>
   public static Piece NewPieceForPrototype(string? masterName)
   {
      return new Piece(masterName);
   }

   public List<FlavorPieceDescription>
      FlavorPieceDescriptionList = new List<FlavorPieceDescription>();

   /// <summary>
   /// Writes the map position and world matrix fields directly instead of through the properties,
   /// so no drawer call is made. The matrix stays the default Matrix until a position is set. Face
   /// = 0 goes through the setter but leaves the facing at its initial 0, so the drawer is not
   /// reached there either.
   /// </summary>
   protected Piece(string? masterName,
                   string? modelName, Model model,
                   MapCoord hexMapPos)
   {
      this.MasterName = masterName;
      this.m_MapPos = hexMapPos;
      this.Face = 0;
      this.ModelName = modelName;

      this.m_WorldMatrix = new Matrix();

      this.m_Mover = null;


      // The name cache is cleared so that GetName rebuilds its result from these names.
      UnitName = "DefaultName";
      DisplayName = null;
      GetNameFormattedResult = null;
   }

   /// <summary>
   /// Runs once before Piece is first used. It creates the shared publisher and subscribes a single
   /// handler to the carrier load or unload event for all pieces.
   /// </summary>
   static Piece()
   {
      Piece.Publisher = new UIPublisher<Piece>();

      IPieceCarrier.PieceLoadOrUnloadingHandler += new IPieceCarrier.PieceLoadOrUnloading
                                            (CohPieceCarrier_PieceLoadOrUnloadingHandler);
   }

   /// <summary>
   /// On a load or unload, both the carried piece and its carrier re-place their flavor models, so
   /// both must have a FlavorHolder.
   /// </summary>
   static void CohPieceCarrier_PieceLoadOrUnloadingHandler(Piece carry, Piece carrier)
   {
      carry.FlavorHolder.PlaceFlavorPieces();

      carrier.FlavorHolder.PlaceFlavorPieces();
   }


   /// <summary>
   /// The base version only publishes the destruction to subscribers.
   /// </summary>
   public virtual void PrepareToDie()
   {
      Piece.Publisher.UpdateDestruction(this);
   }


   #endregion constructors


   #region Location and Orientation

   /// <summary>
   /// Hex side index, held in 0..5 by the Face setter.
   /// </summary>
   int m_Face;

   MapCoord m_MapPos;

   WorldCoord m_WorldPos;
   /// <summary>
   /// Cached transform that the drawer rebuilds on position, facing or animation changes;
   /// WorldMatrix and ParentMatrix return it.
   /// </summary>
   Matrix m_WorldMatrix;

   /// <summary>
   /// Delegates the arc test to the map coordinate, passing the current facing.
   /// </summary>
   public bool InForwardArc(MapCoord coord)
   {
      return this.m_MapPos.InForwardArc(coord, this.Face);
   }

   public int Face
   {
      get { return this.m_Face; }
      set
      {
         // oldFace is captured first so the animator can turn from it and the test below can skip
         // redundant matrix rebuilds.
         int oldFace = this.m_Face;

         //if the Animator is running, then require it to Change accordingly.
         if (this.Animator != null)
         {
            // The animator receives the requested value before clamping, so it may see a value
            // outside 0..5.
            this.Animator.ChangeFace(oldFace, value);
         }

         //Range check the input
         if (value < 0)
         {
            // Out-of-range values are clamped, not wrapped: -1 becomes 0 and 7 becomes 5.
            this.m_Face = 0;
         }
         else if (value > 5)
         {
            this.m_Face = 5;
         }
         else
         {
            this.m_Face = value;
         }

         // The matrix is rebuilt only when the stored facing really changes; setting 9 on a piece
         // already at 5 leaves the matrix alone.
         if (this.m_Face != oldFace)
         {
            _pieceDrawer.CalcWorldMatrix(true, this.NudgeHeight, ref this.m_WorldMatrix, this.Face, this.WorldPos);
         }
      }
   }

   /// <summary>
   /// Uses the integer Face while sliding, when there is no animator, or when the animator returns
   /// null; otherwise it uses the animator's facing as a float.
   /// </summary>
   float FaceForWorldMatrix
   {
      get
      {
         if (this.FlyPiece.IsMoving)
         {
            return (float)this.Face;
         }
         if (this.Animator == null)
         {
            return (float)this.Face;
         }

         float? flt = this.Animator.GetFace();
         if (flt == null)
         {
            return (float)this.Face;
         }
         return (float)flt;
      }
   }

   public MapCoord MapPos
   {
      get { return this.m_MapPos; }
      set
      {
         // Order matters: the world position is snapped to the new hex before the matrix is
         // rebuilt from it, and listeners are notified last so they see consistent positions.
         this.m_MapPos = value;
         _pieceDrawer.SnapPositionToMapCoord(ref this.m_WorldPos,
                                             this.MapPos);

         _pieceDrawer.CalcWorldMatrix(true, this.NudgeHeight, ref this.m_WorldMatrix, this.FaceForWorldMatrix,
                                this.WorldPos);

         if (PieceMapPosChangingHandler != null)
         {
            PieceMapPosChangingHandler(this);
         }
      }
   }

   public void SlideMe(IHexMap hexMap,
                       Terrain terrain,
                       DecalManager decalManager,
                       MapCoord toPos,
                       int? toFace)
   {
      // Captures the start position and a point 1000 units ahead along the current forward vector,
      // before the move changes them.
      Vector3 fromPos = (Vector3)this.WorldPos;

      WorldCoord wc = this.WorldPos;
      Vector3 front = new Vector3(wc.x + (this.WorldMatrix.Forward.X * 1000.0f),
                                  this.WorldPos.y + (this.WorldMatrix.Forward.Y * 1000.0f),
                                  this.WorldPos.z + (this.WorldMatrix.Forward.Z * 1000.0f));

      // Setting MapPos rebuilds WorldPos and WorldMatrix, so the values read after this describe
      // the end of the slide. Listeners of PieceMapPosChangingHandler already see the piece at its
      // destination.
      this.MapPos = toPos;
      if (toFace != null)
      {
         this.Face = (int)toFace;
      }

      WorldCoord wc2 = this.WorldPos;

      Vector3 endPos = new Vector3(wc2.x + (this.WorldMatrix.Forward.X * 1000.0f),
                                   this.WorldPos.y + (this.WorldMatrix.Forward.Y * 1000.0f),
                                   this.WorldPos.z + (this.WorldMatrix.Forward.Z * 1000.0f));

      // Mover must be set here. Only tank-terrain movers leave track decals, and every other move
      // type uses no tracks.
      var trackType = this.Mover.GetTerrainMoveType() == TerrainMoveType.TankTerrain ? FlyPiece.TrackTypes.Tank :
                                                                                       FlyPiece.TrackTypes.No;

      this.FlyPiece.StartFly(hexMap,
                             terrain,
                             decalManager,
                             trackType,
                             fromPos,
                             front,
                            (Vector3)this.WorldPos,
                             endPos);

      // Any animator rotation is stopped once the slide has started.
      if (this.Animator != null)
      {
         this.Animator.StopRotate();
      }
   }


   #endregion Location and Orientation

   #region World Location and Orientation


   /// <summary>
   /// Relays the FlyPiece finish to the static event, passing this piece.
   /// </summary>
   protected void OnPieceDoneFlying()
   {
      if (PieceDoneFlyingHandler != null)
      {
         PieceDoneFlyingHandler(this);
      }
   }




   public WorldCoord WorldPos
   {
      get { return this.m_WorldPos; }
      set
      {
         // Setting the world position does not change MapPos. The matrix rebuild here differs from
         // SetWorldPosForStacking only in passing true as the first drawer argument.
         this.m_WorldPos = value;
         _pieceDrawer.CalcWorldMatrix(true,
                                      this.NudgeHeight,
                                      ref this.m_WorldMatrix,
                                      this.FaceForWorldMatrix,
                                      this.WorldPos);
      }
   }


   /// <summary>
   /// Passed to every matrix rebuild; a change takes effect only at the next position, facing or
   /// animation update.
   /// </summary>
   [XmlIgnore]
   public float NudgeHeight { get; set; }

   public void SetWorldPosForStacking(WorldCoord wc)
   {
      // Same as the WorldPos setter except that the drawer's first argument is false.
      this.m_WorldPos = wc;

      _pieceDrawer.CalcWorldMatrix(false,
                             this.NudgeHeight,
                             ref this.m_WorldMatrix,
                             this.FaceForWorldMatrix,
                             this.WorldPos);
   }

   public Matrix WorldMatrix
   {
      get { return this.m_WorldMatrix; }
   }

   /// <summary>
   /// Serves the IFlavorPieceParent role by returning the cached world matrix.
   /// </summary>
   public Matrix ParentMatrix()
   {
      return this.WorldMatrix;
   }

   public void PlaceFlavorPieces()
   {
      this.FlavorHolder.PlaceFlavorPieces();
   }


   public void UpdateFlavorPiecesForTurretMove()
   {
      this.FlavorHolder.UpdateFlavorPiecesForTurretMove();
   }

   public virtual void InitializeStrategy()
   {
   }

   /// <summary>
   /// Call this once per instance to get PieceDoneFlyingHandler raised; each further call adds
   /// another subscription, so the event would fire once per call.
   /// </summary>
   public void InitializeEvents()
   {
      this.FlyPiece.FinishedFlyingHandler += new FlyPiece.FinishedFlying(this.OnPieceDoneFlying);
   }

   #endregion World Location and Orientation

   #region Behavior

   /// decorator classes for behavior

   [XmlIgnore]
   protected IPieceMover m_Mover;

   [XmlIgnore]
   protected IPieceCarrier m_Carrier;

   [XmlIgnore]
   protected IPieceAttacker m_Attacker;

   [XmlIgnore]
   protected IPieceHider m_Hider;

   /// <summary>
   /// Not serialized, so after binary deserialization Animator is null and the null checks in Face,
   /// SlideMe and Update skip it.
   /// </summary>
   [NonSerialized]
   [XmlIgnore]
   protected IPieceAnimator m_Animator;

   [XmlIgnore]
   protected IPieceDecalWearer m_PieceDecalWearer;

   /// <summary>
   /// Not serialized. It must be reassigned after binary deserialization before the flavor methods
   /// run or Update runs with an animator, since those use it without a null check.
   /// </summary>
   [NonSerialized]
   [XmlIgnore]
   protected IFlavorHolder m_FlavorHolder;

   [NonSerialized]
   [XmlIgnore]
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   protected IToolTipDrawer m_ToolTipDrawer;


   /// Mover property
   [XmlIgnore]
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public virtual IPieceMover Mover
   {
      get
      {
         return this.m_Mover;
      }
      set
      {
         this.m_Mover = value;
      }
   }
   /// Carrier property
   [XmlIgnore]
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public virtual IPieceCarrier Carrier
   {
      get
      {
         return this.m_Carrier;
      }
      set
      {
         this.m_Carrier = value;
      }
   }


   /// Attacker property

   [XmlIgnore]
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public virtual IPieceAttacker Attacker
   {
      get
      {
         return this.m_Attacker;
      }
      set
      {
         this.m_Attacker = value;
      }
   }

   /// Hider property
   [XmlIgnore]
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public virtual IPieceHider Hider
   {
      get
      {
         return this.m_Hider;
      }
      set
      {
         this.m_Hider = value;
      }
   }


   /// <summary>
   /// Static and shared; assigned only by SetPieceDrawer.
   /// </summary>
   [XmlIgnore]
   static PieceDrawer _pieceDrawer;


   /// Animator property
   [XmlIgnore]
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public virtual IPieceAnimator Animator
   {
      get
      {
         return this.m_Animator;
      }
      set
      {
         this.m_Animator = value;
      }
   }

   /// PieceDecalWearer property
   [XmlIgnore]
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public virtual IPieceDecalWearer PieceDecalWearer
   {
      get
      {
         return this.m_PieceDecalWearer;
      }
      set
      {
         this.m_PieceDecalWearer = value;
      }
   }

   /// FlavorHolder property
   [XmlIgnore]
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public virtual IFlavorHolder FlavorHolder
   {
      get
      {
         return this.m_FlavorHolder;
      }
      set
      {
         this.m_FlavorHolder = value;
      }
   }

   [XmlIgnore]
   public virtual IToolTipDrawer? ToolTipDrawer
   {
      get
      {
         return this.m_ToolTipDrawer;
      }
      private set
      {
         this.m_ToolTipDrawer = value;
      }
   }
   //
   // generic methods
   //

   public virtual void StrategiesOnStartOfTurn()
   {
   }

   public virtual void StrategiesOnEndOfTurn()
   {
   }


   #endregion Behavior

   #region Publisher and Subscriber

   /// <summary>
   /// Created in the static constructor and shared by all pieces for visibility and destruction
   /// notices.
   /// </summary>
   static public UIPublisher<Piece> Publisher;


   #endregion publisher and subscriber

   #region Update and Draw

   /// <summary>
   /// Does nothing without an animator. With one, it advances the animator and rebuilds the matrix
   /// only while the animator is animating and the piece is not sliding. Skinned flavor models are
   /// advanced only if they were in the camera frustum at the last draw.
   /// </summary>
   public void Update(GameTime gameTime, Context context)
   {
      if (this.Animator != null)
      {
         this.Animator.Update(gameTime);

         // If piece is animating and not flying,
         // calculate world matrix
         if (this.Animator.IsAnimating() && !this.FlyPiece.IsMoving)
         {
            _pieceDrawer.CalcWorldMatrix(true, this.NudgeHeight, ref this.m_WorldMatrix, this.FaceForWorldMatrix,
                                   this.WorldPos);
         }

         if (this.FlavorHolder.FlavorModelList != null)
         {
            foreach (FlavorModel item in this.FlavorHolder.FlavorModelList)
            {
               if (item.SuperModel.AsSkinnedModel() != null && item.WasInCameraFrustumLastDraw)
               {
                  item.SuperModel.ModelAnimator.Update(gameTime, context);
               }
            }
         }
      }

   }



   public void Draw(GameTime gameTime,
                    QuakeCamera camera,
                    FlyCamera flyCamera)
   {
      // Only advances the FlyPiece with the given cameras; no other state of the piece is touched.
      this.FlyPiece.Update(gameTime, camera, flyCamera);
   }

   /// <summary>
   /// Writes to path\MasterName.xml, replacing any existing file. It serializes with the runtime
   /// type, so subclass fields are included.
   /// </summary>
   public static void WriteXml(Piece obj, string path)
   {
      //Write the piece as individual file
      string pieceFile = string.Format("{0}\\{1}.xml", path, obj.MasterName);

      using FileStream fs = System.IO.File.Open(pieceFile, FileMode.Create);

      XmlSerializer xmls = new XmlSerializer(obj.GetType());

      xmls.Serialize(fs, obj);

      fs.Close();
   }

   public static void ReadXml(ref Piece obj, string path)
   {
      string t;

      // The first line of PieceClass.txt names the class to create. obj must already hold the
      // MasterName whose XML file is read.
      string s = string.Format("{0}\\PieceClass.txt", path);

      using (FileStream fs = new FileStream(s, FileMode.Open))
      {
         using (StreamReader sr = new StreamReader(fs))
         {
            t = sr.ReadLine();
         }
      }


      Type type;
      Piece? temp = PiecePrototype.CreateClassWithTypename(t, out type);

      if (temp != null)
      {
         string pieceFile = string.Format("{0}\\{1}.xml", path, obj.MasterName);

         using FileStream fs = System.IO.File.Open(pieceFile, FileMode.Open);

         XmlSerializer xmls = new XmlSerializer(temp.GetType());

         // Deserialize is virtual, so the created instance decides how its own type is read.
         temp = temp.Deserialize(xmls, fs);

         // This discards any UnitName stored in the XML and rebuilds it from MasterName with
         // underscores turned to spaces; the name cache is then cleared.
         temp.UnitName = string.Copy(temp.MasterName);
         temp.UnitName = temp.UnitName.Replace('_', ' ');
         temp.GetNameFormattedResult = null;

         obj = temp;

         fs.Close();
      }
      else
      {
         // If the class named in PieceClass.txt can't be created, the caller's reference becomes
         // null.
         obj = null;
      }
   }

   public virtual Piece? Deserialize(XmlSerializer serializer, Stream stream)
   {
      object temp = serializer.Deserialize(stream);
      // Returns null if the stream holds an object that is not a Piece.
      return temp as Piece;
   }

   public void InitializeAfterDeserialization(Piece proto)
   {
      this.InitializeUnserializedFromPrototype(proto);
   }

   public Piece? Clone()
   {
      // Shallow copy: behavior components, FlyPiece, textures and FlavorPieceDescriptionList are
      // shared with the original until they are reassigned.
      var ret = this.MemberwiseClone() as Piece;
      return ret;
   }

   public void InitializeUnserializedFromPrototype(Piece proto)
   {
      // Requires FlavorHolder to be set.
      this.FlavorHolder.InitializeUnserializedFromPrototype(proto);
   }


   #endregion Update and Draw

   #region Interface ISpaceSounder members

   Vector3? ISpaceSounder.GetPosition()
   {
      // The sound position is the piece's world position.
      return (Vector3)this.WorldPos;
   }

   string ISpaceSounder.GetSoundBankName()
   {
      return this.SoundBankName;
   }

   #endregion

   #region Interface ICommandTarget members

   public string GetCommandId()
   {
      return this.UnitName;
   }

   #endregion

   #region Prototype Members

   public virtual void CopyCertainPropertiesFromPrototype()
   {
   }

   #endregion

   #region Interface INamed Members


   public string? GetAbbr()
   {
      // Looked up from the prototype data by MasterName.
      return PiecePrototype.FindAbbr(this.MasterName);
   }

   /// <summary>
   /// Cache for GetName. Each assignment of UnitName or DisplayName in this class is followed by
   /// resetting it to null.
   /// </summary>
   [NonSerialized]
   [XmlIgnore]
   string? GetNameFormattedResult;

   public string GetName()
   {
      // DisplayName takes priority over UnitName. For example, a null DisplayName and a UnitName
      // of "Rifle_Squad" give "Rifle Squad", which is kept until the cache is cleared.
      if (this.GetNameFormattedResult == null)
      {
         this.GetNameFormattedResult = this.DisplayName != null ? this.DisplayName.Replace("_", " ") :
                                                                  this.UnitName.Replace("_", " ");

      }
      return this.GetNameFormattedResult;
   }

#endregion
#region Internal util

   public void ChangeName(string? name)
   {
      // Sets both names so that GetName returns the new name with underscores turned to spaces.
      this.UnitName = name;
      this.DisplayName = name;
      this.GetNameFormattedResult = null;
   }

#endregion
   //
   // for combat narrative
   //
   public Vector2 ScreenCoord(GraphicsDevice device, QuakeCamera fpsCam)
   {
      // Projects the origin through a translation to the world position, which gives the piece's
      // screen pixel position; the projected depth is dropped.
      Vector3 v4 = (Vector3)this.WorldPos;

      Vector3 v3 = device.Viewport.Project(new Vector3(0, 0, 0),
                                           fpsCam.ProjectionMatrix,
                                           fpsCam.ViewMatrix,
                                           Matrix.CreateTranslation(v4));

      return new Vector2(v3.X, v3.Y);
   }
}
