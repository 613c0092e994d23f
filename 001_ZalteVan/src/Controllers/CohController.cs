/*
 * Keeps the 3D view of pieces in step with the game model: status billboards over pieces,
 * selection rings under them, victory-hex decals and medals, and queued attack effects. Model
 * changes reach it through static events and Piece.Publisher, but UpdatePiece only records the
 * piece in a locked dirty list. Update, called once per frame, works through that list with
 * DoUpdatePiece, then steps each queued AnimationJob and drops the finished ones. LoadContent must
 * run before any of this, because it sets Context and ActiveBillboards and fills ManagerList,
 * which Clear, DestroyPiece and the hidden-piece path all walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.ViewSpace.Particles;
using ZalteVan.ViewSpace.Scenery;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Command;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.StringStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.Controllers.Reports;
using ZalteVan.Properties;
using Object = System.Object;

namespace ZalteVan.Controllers
{
    public class CohController
    {
        /// <summary>
        /// Static, so every controller instance reports and voices through the same subject. The
        /// strings passed to Voice and Report, such as AttackAndHit, act as keys for the cue to
        /// play.
        /// </summary>
        public static Subject PieceSubject = new Subject();
        /// <summary>
        /// Set by the caller of AddAttackSequence. AttackSequence uses it to pick the impact
        /// effect, the flying text and the voice cue. Destroy also kills the defender's flavor
        /// models and strips its markers at once.
        /// </summary>
        public enum HitResult { Hit, Miss, Destroy }
        /// <summary>
        /// Assigned in LoadContent, not in the constructor, so it is null until LoadContent has
        /// run.
        /// </summary>
        private Context Context;
        private readonly Game Game;
        private readonly IMapHeight MapHeight;
        /// <summary>
        /// Supplied in LoadContent. Each BillboardManager field below is filled through a ref
        /// argument to AddBillboard, so all of them are null before that call.
        /// </summary>
        private ActiveBillboardManager ActiveBillboards;
        private BillboardManager HastyDefense;
        private BillboardManager Immobilized;
        private BillboardManager DamageFoot;
        private BillboardManager DamageVehicle;
        private BillboardManager InTrench;
        private BillboardManager InGunPit;
        private BillboardManager InBunker;
        private BillboardManager Hidden;
        private BillboardManager SelectUnit;
        private BillboardManager GroupUnit;
        private BillboardManager GroupUnitMoved;
        private BillboardManager GermanVic;
        private BillboardManager RussianVic;
        private BillboardManager GermanVicDecal;
        private BillboardManager RussianVicDecal;
        private readonly SceneryManager SceneryManager;
        private readonly List<AnimationJob> AnimationList = new List<AnimationJob>();
        /// <summary>
        /// Holds the same fifteen managers loaded in LoadContent. DestroyPiece and the hidden-piece
        /// branch of DoUpdatePiece use it to switch every marker off for one piece.
        /// </summary>
        private readonly List<BillboardManager> ManagerList; // so as to simplify clearing all the billboard managers

        /// <summary>
        /// Written by event handlers through UpdatePiece and drained by Update. It is always
        /// touched under a lock on the list itself. UpdatePiece skips pieces already present, so
        /// several changes to one piece between frames cost a single DoUpdatePiece.
        /// </summary>
        private readonly List<Piece> DirtyPieces= new List<Piece>(); // UI commands to update the pieces

        /// <summary>
        /// The three subscriptions are to static events. Their handlers reach ActiveBillboards and
        /// Context, which only LoadContent sets.
        /// </summary>
        public CohController(Game game, IMapHeight iMapHeight, SceneryManager sceneryManager)
        {
            Game = game;
            SceneryManager = sceneryManager;
            MapHeight = iMapHeight;
            ManagerList = new List<BillboardManager>();


            PieceManager.PieceDyingHandler += PieceManager_PieceDyingHandler;
            Piece.PieceDoneFlyingHandler += Piece_PieceDoneFlyingHandler;
            CohPlayerScores.VictoryHexesChanging += CohPlayerScores_VictoryHexesChanging;
        }

        /// <summary>
        /// Victory markers are redrawn at once when the hexes change, not deferred through the
        /// dirty list.
        /// </summary>
        void CohPlayerScores_VictoryHexesChanging()
        {
            UpdatePlayer();
        }

        /// <summary>
        /// A piece that has landed is only queued; its markers are rebuilt on the next Update.
        /// </summary>
        private void Piece_PieceDoneFlyingHandler(Piece piece)
        {
            UpdatePiece(piece);
        }
        /// <summary>
        /// Resets each per-kind manager, then the active manager that tracks which pieces show
        /// which markers.
        /// </summary>
        public void Clear()
        {
            foreach (var manager in ManagerList)
            {
                manager.Clear(); // clear individual managers
            }
            ActiveBillboards.Clear();
        }

        /// <summary>
        /// Matches this controller's managers by name in another manager collection and clears any
        /// it finds; names with no match are skipped. Then every medal model with either prefix is
        /// removed from the scenery, wherever it stands.
        /// </summary>
        public void ClearEditorBillboards(BillboardManagerManager bmm)
        {
            foreach (var oldManager in ManagerList)
            {
                var bm = bmm.Find(oldManager.GetName());
                if (bm != null)
                {
                    bm.Clear();
                }
            }

            SceneryManager.Remove(x => x.ModelName.StartsWith("RedStar_RusVict_Resize_Scenery"));
            SceneryManager.Remove(x => x.ModelName.StartsWith("IronCross_GermanVict_Resize_Scenery"));



        }
        
        /// <summary>
        /// Only content is checked for null. Each AddBillboard call assigns its field through ref,
        /// and that must happen before the field is added to ManagerList; adding first would put
        /// nulls in the list.
        /// </summary>
        public void LoadContent(ContentManager content, ActiveBillboardManager activeBillboards, Context context)
        {
            if (content == null)
                throw new ArgumentNullException("content");


            Context = context;
            ActiveBillboards = activeBillboards;
            ActiveBillboards.AddBillboard(content, ref HastyDefense, @"Data\Billboards\System\HastyDefense.png");
            ActiveBillboards.AddBillboard(content, ref Immobilized, @"Data\Billboards\System\Immobilized.png");
            ActiveBillboards.AddBillboard(content, ref DamageFoot, @"Data\Billboards\System\DamageFoot.png");
            ActiveBillboards.AddBillboard(content, ref DamageVehicle, @"Data\Billboards\System\DamageVehicle.png");
            ActiveBillboards.AddBillboard(content, ref InTrench, @"Data\Billboards\System\InTrench.png");
            ActiveBillboards.AddBillboard(content, ref InGunPit, @"Data\Billboards\System\InGunPit.png");
            ActiveBillboards.AddBillboard(content, ref InBunker, @"Data\Billboards\System\InBunker.png");
            ActiveBillboards.AddBillboard(content, ref Hidden, @"Data\Billboards\System\Hidden.png");
            ActiveBillboards.AddBillboard(content, ref SelectUnit, @"Data\Billboards\System\SelectUnit.png");
            ActiveBillboards.AddBillboard(content, ref GroupUnit, @"Data\Billboards\System\GroupUnit.png");
            ActiveBillboards.AddBillboard(content, ref GroupUnitMoved, @"Data\Billboards\System\GroupUnitMoved.png");
            ActiveBillboards.AddBillboard(content, ref GermanVic, @"Data\Billboards\System\GermanVic.png");
            ActiveBillboards.AddBillboard(content, ref RussianVic, @"Data\Billboards\System\RussianVic.png");
            ActiveBillboards.AddBillboard(content, ref GermanVicDecal, @"Data\Billboards\System\GermanVicDecal.png");
            ActiveBillboards.AddBillboard(content, ref RussianVicDecal, @"Data\Billboards\System\RussianVicDecal.png");

            ManagerList.Add(HastyDefense);
            ManagerList.Add(Immobilized);
            ManagerList.Add(DamageFoot);
            ManagerList.Add(DamageVehicle);
            ManagerList.Add(InTrench);
            ManagerList.Add(InGunPit);
            ManagerList.Add(InBunker);
            ManagerList.Add(Hidden);
            ManagerList.Add(SelectUnit);
            ManagerList.Add(GroupUnit);
            ManagerList.Add(GroupUnitMoved);
            ManagerList.Add(GermanVic);
            ManagerList.Add(RussianVic);
            ManagerList.Add(GermanVicDecal);
            ManagerList.Add(RussianVicDecal);

            // Ordinary piece changes are deferred through UpdatePiece, while destruction is
            // handled at once by DestroyPiece.
            Piece.Publisher.AddSubscriber(UpdatePiece);

            Piece.Publisher.AddDestructionSubscriber(DestroyPiece);
        }


        /// <summary>
        /// Turns every marker kind off for the piece, then drops the piece from the active manager.
        /// This runs immediately, not through the dirty list, and leaves decals alone.
        /// </summary>
        public void DestroyPiece(Piece piece)
        {
            foreach (var manager in ManagerList)
                ActiveBillboards.Set(piece, manager, false, MapHeight);
            ActiveBillboards.RemovePiece(piece);
        }

        /// <summary>
        /// Only removes the piece's entry from the active manager; billboards of individual
        /// managers and decals are not touched here.
        /// </summary>
        private void PieceManager_PieceDyingHandler(Piece piece)
        {
            ActiveBillboards.RemovePiece(piece);
        }

        /// <summary>
        /// The lock lets other threads queue pieces safely. A caller blocks while Update is
        /// draining the list, so a piece is never added to the list during that loop.
        /// </summary>
        private void UpdatePiece(Piece piece)
        {

            lock (DirtyPieces)
            {
                if (!DirtyPieces.Contains(piece))
                {
                    DirtyPieces.Add(piece);
                }
            }

        }

        /// <summary>
        /// Rebuilds all view state for one piece in three stages: the dead-piece teardown, then the
        /// markers for a visible or hidden piece, then a recount of victory hexes with voice cues.
        /// A dead piece returns early, so it never reaches the recount.
        /// </summary>
        private void DoUpdatePiece(Piece piece)
        {
            if (piece == null) return;


            // Hp at or below zero counts as dead. The piece loses its active billboards and all
            // three selection decals, and nothing else is rebuilt for it.
            if (piece.Hp() <= 0)
            {
                ActiveBillboards.RemovePiece(piece);
                Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("SelectUnit", new DecalObject(piece.WorldPos, 2.5f) { SpinRate = 0.025f, UnitName = piece.UnitName });
                Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnit", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnitMoved", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                return;
            }
            // A piece the human cannot see has every billboard switched off. Its selection decals
            // are left as they are in this branch.
            if (!piece.HumanVisible)
            {
                foreach (var manager in ManagerList)
                    ActiveBillboards.Set(piece, manager, false, MapHeight);
            }
            else
            {
                // Flavor models are placed again on each update. Once Hp equals MaxHp, any flavor
                // models marked dead are raised, so a piece back at full strength shows every
                // model.
                piece.FlavorHolder.PlaceFlavorPieces();

                if (piece.Hp() == piece.MaxHp())
                {
                    piece.FlavorHolder.RaiseAllFlavorPiecesFromDead();
                }

                // Each status billboard mirrors one piece flag. Immobilized shows while
                // ImmobilizedTurns is above zero: 2 or 1 shows it, 0 hides it.
                ActiveBillboards.Set(piece, HastyDefense, piece.HastyDefense, MapHeight);
                ActiveBillboards.Set(piece, Immobilized, piece.ImmobilizedTurns > 0, MapHeight);
                ActiveBillboards.Set(piece, InTrench, piece.InTrench, MapHeight);
                ActiveBillboards.Set(piece, InGunPit, piece.InGunPit, MapHeight);
                ActiveBillboards.Set(piece, InBunker, piece.InBunker, MapHeight);
                ActiveBillboards.Set(piece, Hidden, piece.Hider.Hidden, MapHeight);


                // Units whose owner is remote or computer-controlled never get selection rings.
                // For the rest the rule is: the moving piece gets SelectUnit, another active piece
                // gets GroupUnitMoved or GroupUnit, and any other piece gets none. Each branch
                // removes the other two kinds, so a unit has at most one of the three. The remove
                // before each AddUnique drops any earlier decal of that kind for the unit first.
                if (!Context.PlayerManager[piece.PlayerName].IsLocal || Context.PlayerManager[piece.PlayerName].IsComputer)
                {
                    Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnit", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                    Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("SelectUnit", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                    Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnitMoved", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                }

                else if (Context.MovingPiece == piece)
                {
                    Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("SelectUnit", new DecalObject(piece.WorldPos, 2.5f) { SpinRate = 0.025f, UnitName = piece.UnitName });
                    Context.GameScene.GameWorld.DecalManager.AddUnique("SelectUnit", new DecalObject(piece.WorldPos, 2.5f) { SpinRate = 0.025f, UnitName = piece.UnitName });

                    Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnit", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                    Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnitMoved", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                }
                else if (Context.ActivePieces.Contains(piece))
                {
                    if (piece.MovedWithGroupMoveThisActivation)
                    {
                        Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnitMoved", new DecalObject(piece.WorldPos, 2.5f) { SpinRate = 0.025f, UnitName = piece.UnitName });
                        Context.GameScene.GameWorld.DecalManager.AddUnique("GroupUnitMoved", new DecalObject(piece.WorldPos, 2.5f) { SpinRate = 0.025f, UnitName = piece.UnitName });

                        Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnit", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                        Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("SelectUnit", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                    }
                    else
                    {
                        Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnit", new DecalObject(piece.WorldPos, 2.5f) { SpinRate = 0.025f, UnitName = piece.UnitName });
                        Context.GameScene.GameWorld.DecalManager.AddUnique("GroupUnit", new DecalObject(piece.WorldPos, 2.5f) { SpinRate = 0.025f, UnitName = piece.UnitName });

                        Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("SelectUnit", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                        Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnitMoved", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
                    }
                }
                else
                {
                    RemoveSelectionDecals(piece);
                }

                // Damage billboards apply only to CohPiece, split on IsVehicle. For example, a
                // vehicle at Hp 1 of MaxHp 2 shows DamageVehicle and hides DamageFoot; at full Hp
                // both are hidden.
                if (piece is CohPiece cohPiece)
                {
                    ActiveBillboards.Set(piece, DamageFoot, piece.Hp() < piece.MaxHp() && !cohPiece.IsVehicle, MapHeight);
                    ActiveBillboards.Set(piece, DamageVehicle, piece.Hp() < piece.MaxHp() && cohPiece.IsVehicle, MapHeight);

                }
            }

            {
                // This runs for each live piece processed, visible or not, so a frame with five
                // dirty pieces recounts the victory hexes five times. At most one cue is voiced
                // per call. The first capturing team with a local human hears CaptureVictoryHex.
                // Only if none does, the first team that lost a hex and has a local human hears
                // EnemyCapturedVictoryHex.
                Context.GameScene.Scenario.CohPlayerScores.UpdateVictoryHexes(Context.GameScene.Scenario.VictoryData, Context.PieceManager, Context.GameScene.PlayerManager, Context.GameScene.PieceScriptManager, out var capturingTeams, out var capturedFromTeams);

                var voiced = false;
                foreach (var team in capturingTeams)
                {
                    if (Context.PlayerManager.DoesTeamHaveALocalHumanPlayer(team))
                    {
                        PieceSubject.Voice(Context.PlayerManager.GetRandomPlayerForTeam(team), "CaptureVictoryHex");
                        voiced = true;
                        break;
                    }
                }

                if (!voiced)
                {
                    foreach (var team in capturedFromTeams)
                    {
                        if (Context.PlayerManager.DoesTeamHaveALocalHumanPlayer(team))
                        {
                            PieceSubject.Voice(Context.PlayerManager.GetRandomPlayerForTeam(team), "EnemyCapturedVictoryHex");
                            break;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Used for unselected pieces and for defenders destroyed in AttackSequence. Removal goes
        /// by unit name, so the position in the DecalObject passed along does not need to match.
        /// </summary>
        private void RemoveSelectionDecals(Piece piece)
        {
            Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnit", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
            Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("SelectUnit", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
            Context.GameScene.GameWorld.DecalManager.RemoveByUnitName("GroupUnitMoved", new DecalObject(piece.WorldPos, 2.5f) { UnitName = piece.UnitName });
        }

        /// <summary>
        /// Every piece is only marked dirty, so the real work happens on the next Update.
        /// UpdatePlayer, by contrast, runs at once.
        /// </summary>
        public void UpdateAll()
        {
            foreach (Piece piece in Context.PieceManager)
                UpdatePiece(piece);
            UpdatePlayer();
        }

        /// <summary>
        /// Walks every victory hex in the owner list. Axis hexes get the German decal and lose the
        /// Russian one, and Allies hexes get the reverse. Hexes owned by any other team are left
        /// untouched. When the option is on, the rival medal at this exact position is removed and
        /// the owner's medal is added above the hex center. When the option is off, medals already
        /// present stay where they are.
        /// </summary>
        public void UpdatePlayer()
        {
            // Reassigned for each owned hex before it is used.
            WorldCoord here = new WorldCoord();

            var victoryMedalHeightAboveGround = 4.0f;

            WorldCoord.GetHexSizeInWorldCoord().Length();

            foreach (VictoryHexAndOwner victoryCoordinate in Context.GameScene.Scenario.CohPlayerScores.VictoryOwnerList)

            {
                if (victoryCoordinate.OwnerTeamName == TeamName.Axis)
                {
                    Context.GameScene.GameWorld.DecalManager.AddUnique("GermanVicDecal", new DecalObject(victoryCoordinate.Coord.ToCenterOfHexWorldCoord(), 2.5f ));
                    Context.GameScene.GameWorld.DecalManager.Remove("RussianVicDecal", new DecalObject(victoryCoordinate.Coord.ToCenterOfHexWorldCoord(), 2.5f));
                    // Subtracting (0, -4, 0) raises the point by 4 on Y; a hex center at Y 10
                    // gives a medal at Y 14. The same value is used to match the rival medal's
                    // Position exactly.
                    here = victoryCoordinate.Coord.ToCenterOfHexWorldCoord() - new WorldCoord(0, -victoryMedalHeightAboveGround, 0);
                    if (OptionManager.Instance.ShowVictoryMedals())
                    {
                        SceneryManager.Remove(x =>
                            x.ModelName.StartsWith("RedStar_RusVict_Resize_Scenery") && x.Position == here);

                        // AddSceneryUniquely can return null, and the spin is set only on a model
                        // it returns.
                        var s = SceneryManager.AddSceneryUniquely("IronCross_GermanVict_Resize_Scenery", here);

                        if (s != null)
                            s.YSpin = 0.05f;
                    }
                }
                else if (victoryCoordinate.OwnerTeamName == TeamName.Allies)
                {
                    Context.GameScene.GameWorld.DecalManager.AddUnique("RussianVicDecal", new DecalObject(victoryCoordinate.Coord.ToCenterOfHexWorldCoord(), 2.5f ) );
                    Context.GameScene.GameWorld.DecalManager.Remove("GermanVicDecal", new DecalObject(victoryCoordinate.Coord.ToCenterOfHexWorldCoord(), 2.5f ));
                    here = victoryCoordinate.Coord.ToCenterOfHexWorldCoord() - new WorldCoord(0, -victoryMedalHeightAboveGround, 0);
                    if (OptionManager.Instance.ShowVictoryMedals())
                    {
                        SceneryManager.Remove(x =>
                            x.ModelName.StartsWith("IronCross_GermanVict_Resize_Scenery") && x.Position == here);

                        // Same as the Axis branch with the roles swapped: the German medal at this
                        // position goes, and the Russian one is added.
                        var s = SceneryManager.AddSceneryUniquely("RedStar_RusVict_Resize_Scenery", here);

                    if (s != null)
                            s.YSpin = 0.05f;
                    }
                }
            }
        }

        /// <summary>
        /// Dirty pieces are processed before animations, each under its own lock. The list is
        /// cleared only after the loop, and UpdatePiece waits on the same lock, so no queued piece
        /// is lost.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            lock (DirtyPieces)
            {
                foreach (var piece in DirtyPieces)
                {
                    DoUpdatePiece(piece);
                }

                DirtyPieces.Clear();
            }

            // A job that sets AllDone during this call is removed in the same frame. A job that
            // returned early stays queued and runs again next frame.
            lock (AnimationList)
            {
                foreach (var job in AnimationList)
                {
                    job.UpdateAnimation(job, gameTime);
                }
                AnimationList.RemoveAll(x => x.AllDone);
            }
        }


        /// <summary>
        /// Defender may be null for an attack on a hex; AttackSequence then uses TargetPos and
        /// skips the defender's models, text and voice. The lock keeps adds from other threads off
        /// the list while Update walks it.
        /// </summary>
        public void AddAttackSequence(CohPiece attacker, CohPiece defender, MapCoord targetPos, HitResult hitResult, Vector2 flyingTextPosition, string damageName)
        {
            var job = new AnimationJob(attacker, defender, targetPos, hitResult, flyingTextPosition, damageName) { UpdateAnimation = AttackSequence };

            lock (AnimationList)
            {
                AnimationList.Add(job);
            }
        }

        /// <summary>
        /// Called once per frame until it finishes. The first pass starts the attacker's fire
        /// animation, and the method returns while that animation plays. After that, flavor attack
        /// animations are triggered on every call that gets this far, including calls that then
        /// return because the fly camera is still blocking. Once past the camera, the rest runs in
        /// a single call.
        /// </summary>
        private void AttackSequence(AnimationJob job, GameTime gameTime)
        {
            if (job.FirstPass)
            {
                job.FirstPass = false;
                // Aims at the defender's WorldPos when there is a defender, otherwise at the
                // target hex.
                job.Attacker.Animator.FireAt(job.Defender != null ? job.Defender.WorldPos : job.TargetPos, job.Attacker.MapPos);
            }

            if (job.Attacker.Animator.IsAttacking())
                return;
            
            foreach (var flavorPiece in job.Attacker.FlavorHolder.FlavorModelList)
            {
                if (flavorPiece.SuperModel.ModelAnimator != null)
                {
                    flavorPiece.SuperModel.ModelAnimator.Attack();
                }
            }

            var flyCamera = Game.Services.GetService(typeof(FlyCamera)) as FlyCamera;
            Game.Services.GetService(typeof(QuakeCamera));

            if (flyCamera != null && flyCamera.IsBlockingDelay(gameTime))
                return;
            
            // On a Hit, the first flavor model that has an animator is always spared. Each later
            // one dies with a 0.5 chance if CanDieAsCasualty allows it. For three animated models,
            // the first survives and the second and third each fall about half the time. On
            // Destroy, every animated model dies.
            var onceOnly = true;
            if (job.Defender != null)
            {
                foreach (var flavorPiece in job.Defender.FlavorHolder.FlavorModelList)
                {
                    // Marking a model InvisibleDead depends only on Destroy and
                    // RemoveWhenUnitDies, not on whether the model has an animator.
                    if (job.JobHitResult == HitResult.Destroy && flavorPiece.SuperModel.RemoveWhenUnitDies)
                    {
                        flavorPiece.InvisibleDead = true;
                    }


                    if (flavorPiece.SuperModel.ModelAnimator != null)
                    {
                        if (job.JobHitResult == HitResult.Destroy)
                        {
                            flavorPiece.SuperModel.ModelAnimator.Die();
                        }
                        else if (job.JobHitResult == HitResult.Hit)
                        {
                            if (FluffyRandGen.NextFloat() < 0.5f)
                            {
                                if (flavorPiece.SuperModel.ModelAnimator.CanDieAsCasualty())
                                {
                                    if (!onceOnly)
                                    {
                                        flavorPiece.SuperModel.ModelAnimator.Die();
                                    }
                                }
                            }
                        }

                        onceOnly = false;

                    }
                }

                // A destroyed defender loses its billboards and selection rings here, without
                // waiting for an Hp-driven DoUpdatePiece.
                if (job.JobHitResult == HitResult.Destroy)
                {
                    ActiveBillboards.RemovePiece(job.Defender);
                    RemoveSelectionDecals(job.Defender);
                }
            }

            // Tracers are chosen in this order: a mortar first; then infantry, meaning neither
            // vehicle nor gun, with small arms; then large arms if Attack or AttackVsArmor is at
            // least 8; otherwise generic. A gun with Attack 6 and AttackVsArmor 8 gets the large
            // tracer.
            if (job.Attacker.IsMortar)
            {
                EmitterLibrary.MortarTracer(gameTime, job.Attacker.WorldPos, job.TargetPos, 900, 300);
            }
            else if (!(job.Attacker.IsVehicle || job.Attacker.IsGun))
            {
                EmitterLibrary.SmallArmsTracer(gameTime, job.Attacker.WorldPos, job.TargetPos);
            }
            else if (job.Attacker.Attack >= 8 || job.Attacker.AttackVsArmor >= 8)
            {
                EmitterLibrary.LargeArmsTracer(gameTime, job.Attacker.WorldPos, job.TargetPos);
            }

            else
            {
                EmitterLibrary.GenericTracer(gameTime, job.Attacker.WorldPos, job.TargetPos);
            }

            // The impact lands on the defender's MapPos or the target hex. Hit and Destroy share
            // the hit effect, and the effect is split only by the vehicle or gun test.
            switch (job.JobHitResult)
            {
                case HitResult.Hit:
                case HitResult.Destroy:
                    if (!(job.Attacker.IsVehicle || job.Attacker.IsGun))
                    {
                        EmitterLibrary.SmallArmsAttackHit(gameTime, job.Defender != null ? job.Defender.MapPos : job.TargetPos);
                    }
                    else
                    {
                        EmitterLibrary.GenericAttackHit(gameTime, job.Defender != null ? job.Defender.MapPos : job.TargetPos);
                    }
                    break;
                case HitResult.Miss:
                    if (!(job.Attacker.IsVehicle || job.Attacker.IsGun))
                    {
                        EmitterLibrary.SmallArmsAttackMiss(gameTime, job.Defender != null ? job.Defender.MapPos : job.TargetPos);
                    }
                    else
                    {
                        EmitterLibrary.GenericAttackMiss(gameTime, job.Defender != null ? job.Defender.MapPos : job.TargetPos);
                    }
                    break;
                default:
                    // All three declared HitResult values are handled above, so only a value cast
                    // from outside the enum reaches this throw.
                    throw new ArgumentOutOfRangeException();
            }


            PieceSubject.Report(job.Attacker, "Attack");

            // The exact damage name is shown only when the defender's owner is a local human;
            // everyone else sees a generic damaged message. For voice, the attacking side has
            // priority, so at most one cue is played, and none when neither side is a local human.
            if (job.Defender != null)
            {
                var attackingPlayer = Context.PlayerManager[job.Attacker.PlayerName];
                var defendingPlayer = Context.PlayerManager[job.Defender.PlayerName];
                switch (job.JobHitResult)
                {
                    case HitResult.Hit:
                        if (defendingPlayer.IsHumanAndLocal)
                        {
                            FlyingTextManager.AddFloatFade(gameTime, string.Format(Resources.CohAttacker_AttackPiece__0__is__1_, job.Defender.UnitName.StripUnderscores(), job.DamageName), Color.Yellow, job.Defender, job.FlyingTextPosition);
                        }
                        else
                        {
                            FlyingTextManager.AddFloatFade(gameTime, string.Format(Resources.CohAttacker_AttackPiece__0__is_damaged, job.Defender.UnitName.StripUnderscores()), Color.Yellow, job.Defender, job.FlyingTextPosition);
                        }
                        if (attackingPlayer.IsHumanAndLocal)
                        {
                            PieceSubject.Voice(attackingPlayer, "AttackAndHit");
                        }
                        else if (defendingPlayer.IsHumanAndLocal)
                        {
                            PieceSubject.Voice(defendingPlayer, "AttackedAndHit");
                        }
                        break;
                    case HitResult.Miss:
                        FlyingTextManager.AddFloatFade(gameTime, Resources.CohAttacker_AttackPiece_Missed, Color.White, job.Defender, job.FlyingTextPosition);
                        if (attackingPlayer.IsHumanAndLocal)
                        {
                            PieceSubject.Voice(attackingPlayer, "AttackAndMiss");
                        }
                        else if (defendingPlayer.IsHumanAndLocal)
                        {
                            PieceSubject.Voice(defendingPlayer, "AttackedAndMiss");
                        }
                        break;
                    case HitResult.Destroy:
                        FlyingTextManager.AddFloatFade(gameTime, string.Format(Resources.CohAttacker_AttackPiece__0__is_destroyed_, job.Defender.UnitName.StripUnderscores()), Color.Yellow, job.Defender, job.FlyingTextPosition);
                        if (attackingPlayer.IsHumanAndLocal)
                        {
                            PieceSubject.Voice(attackingPlayer, "AttackAndDestroy");
                        }
                        else if (defendingPlayer.IsHumanAndLocal)
                        {
                            PieceSubject.Voice(defendingPlayer, "AttackedAndDestroy");
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // A mortar always creates craters at the target, with zero for the three numeric
            // arguments. Other attackers need AttackVsArmor of at least 5, and the amount rises by
            // one for every 3 points above 5: 5 gives 1, 8 gives 2, 11 gives 3.
            if (job.Attacker.IsMortar)
            {
                new CreateCraters_Command(Context.GameScene.GameWorld.BillboardManagerManager, job.Attacker, Context.GameScene, job.TargetPos, 0, 0, 0).Execute();
            }
            else if (job.Attacker.AttackVsArmor >= 5)
            {
                var amount = (job.Attacker.AttackVsArmor - 5) / 3 + 1;
                new CreateCraters_Command(Context.GameScene.GameWorld.BillboardManagerManager, job.Attacker, Context.GameScene, job.TargetPos, amount, 0.3f, 0.9f).Execute();
            }


            // Reached only after the whole sequence has run once past both waits. Update then
            // removes the job.
            job.AllDone = true;
        }

        /// <summary>
        /// One queued attack. The inputs are read-only, while FirstPass and AllDone track progress
        /// across frames. AddAttackSequence sets UpdateAnimation to AttackSequence, and Update
        /// calls it with the job itself.
        /// </summary>
        private class AnimationJob
        {
            public readonly CohPiece Attacker;
            public readonly CohPiece Defender;
            public readonly MapCoord TargetPos;
            public readonly HitResult JobHitResult;
            public readonly Vector2 FlyingTextPosition;
            public readonly string DamageName;
            public bool AllDone;
            public delegate void AnimationWorking(AnimationJob data, GameTime gameTime);
            public AnimationWorking UpdateAnimation;
            /// <summary>
            /// Makes sure FireAt is issued only on the first call, even though the job is updated
            /// every frame.
            /// </summary>
            public bool FirstPass = true ;

            public AnimationJob(CohPiece attacker, CohPiece defender, MapCoord targetPos, HitResult jobHitResult, Vector2 flyingTextPosition, string damageName)
            {
                Attacker = attacker;
                Defender = defender;
                TargetPos = targetPos;
                JobHitResult = jobHitResult;
                FlyingTextPosition = flyingTextPosition;
                DamageName = damageName;

            }
        }
    }
}
