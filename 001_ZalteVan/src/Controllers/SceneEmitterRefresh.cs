/*
 * Keeps particle emitters in step with smoke on the hex map and with destroyed vehicles. The
 * constructor loads emitter settings from XML into the static Settings and subscribes to two
 * static events: a hex property being modified and a piece being added to a piece manager. Both
 * events, like Restore, end in Refresh. Refresh first force-expires Smoke1 and Smoke2 emitters
 * whose hex no longer has that smoke, then adds an emitter for each smoking hex that lacks one,
 * and a smoke column with three fires for each dead vehicle that lacks one. The static velocity
 * callbacks read the same Settings to give new particles their motion.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.Serializers;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ViewSpace.Particles;

namespace ZalteVan.Controllers
{
    public class SceneEmitterRefresh
    {
        /// <summary>
        /// Settings is static so the static velocity callbacks can read it. Each new instance
        /// replaces it when the constructor calls OpenSettings.
        /// </summary>
        public static EmitterSettings Settings = new EmitterSettings();

        readonly Context Context;

        readonly EmitterManager Manager;

        readonly HexMapMeasure Measure;

        public SceneEmitterRefresh(Context _context, EmitterManager _manager, HexMapMeasure measure)
        {
            Context = _context;
            Measure = measure;
            Manager = _manager;

            // Both events are static, so each constructed instance adds its own handlers, and the
            // events keep a reference to that instance.
            HexMap.ModifyingPropertyHandler += HexMap_ModifyProperty;
            PieceManager.PieceAddingHandler += DeadPieceManager_PieceAddingHandler;
            OpenSettings();
        }

        public void OpenSettings()
        {
            XmlSerializer<EmitterSettings> xmlr = new XmlSerializer<EmitterSettings>();
            // The loaded object replaces the settings that every instance and both velocity
            // callbacks read.
            Settings = xmlr.Read("Content/Particles/EmitterSettings.xml");
        }

        void DeadPieceManager_PieceAddingHandler(Piece piece)
        {
            Refresh();
        }

        /// <summary>
        /// Only Smoke1 and Smoke2 changes trigger a refresh. The coordinate, property and player
        /// and team view limits are not used here, because Refresh rescans the whole map.
        /// </summary>
        void HexMap_ModifyProperty(MapCoord coord, HexProperty prop, HexProperty.Types type, ModelSpace.Players.PlayerName? playerViewLimitation, ModelSpace.Players.TeamName? teamViewLimitation)
        {
            switch (type)
            {
                case HexProperty.Types.Smoke1:
                case HexProperty.Types.Smoke2:
                    Refresh();
                    break;
            }
        }

        public void Restore()
        {
            Refresh();
        }

        void Refresh()
        {
            GameTime gameTime = this.Context.GameTime;
            foreach (Emitter emitter in Manager)
            {
                // An emitter is flagged only when its name matches a smoke type and its hex now
                // has a count of zero for that type. All other emitters, including the
                // burning-vehicle ones, are left alone.
                if ((emitter.Name == "Smoke1" && 
                    Context.HexMap.GetPropNumber(emitter.mapPos, HexProperty.Types.Smoke1) == 0) ||
                    (emitter.Name == "Smoke2" &&
                    Context.HexMap.GetPropNumber(emitter.mapPos, HexProperty.Types.Smoke2) == 0))
                {
                    emitter.ForceExpire = true;
                }
            }
            // Expiry runs before the queries below read EmitterList, so any emitter that
            // ExpireEmitters removes is no longer counted as covering its hex.
            Manager.ExpireEmitters(gameTime);

            // These are deferred LINQ queries. Each Contains call below re-reads EmitterList, so
            // they see the list as it is at that moment.
            var smoke1 = Manager.EmitterList.Where(e => e.Name == "Smoke1").Select((e) => e.mapPos);
            var smoke2 = Manager.EmitterList.Where(e => e.Name == "Smoke2").Select((e) => e.mapPos);

            foreach (MapCoord c in Context.HexMap.PropertyCoordList)
            {
                HexProperty frp = Context.HexMap.GetProp(c);
                // A hex with a positive Smoke1 count and no Smoke1 emitter at its map position
                // gets a new emitter. Hexes that are already covered are skipped, so repeated
                // refreshes do not stack emitters on one hex.
                if (frp[HexProperty.Types.Smoke1].Number > 0 && !smoke1.Contains(c))
                {
                    var emitter = new Emitter("Smoke1",
                                              Settings.Smoke1Name,
                                              c,
                                              "Particles/smokeEffect",
                                              Settings.Smoke1Number,
                                              Settings.Smoke1MaxAge,
                                               null,
                                              Settings.Smoke1Size) 
                    { DestinationBlendMode = Settings.Smoke1BlendMode };
                    // The offset to the tile centre is half the tile width and height, converted
                    // to a world coordinate. Its y is zeroed so it only shifts the point across
                    // the map, and the hex's world position is then raised by 3 on y.
                    WorldCoord t = new TexCoord((float)(Measure.HexTileWidth / 2.0), (float)(Measure.HexTileHeight / 2.0));//calc center.
                    t.y = 0;
                    var centerPosition = (WorldCoord)c + new WorldCoord(0, 3, 0) + t;
                    Manager.AddParticle(gameTime, (Vector3)centerPosition, emitter);
                }
                // Smoke2 is checked on its own, so a hex that carries both smoke types gets two
                // emitters.
                if (frp[HexProperty.Types.Smoke2].Number > 0 && !smoke2.Contains(c))
                {
                    var emitter = new Emitter("Smoke2",
                                              Settings.Smoke2Name,
                                              c,
                                              "Particles/smokeEffect",
                                              Settings.Smoke2Number,
                                              Settings.Smoke2MaxAge,
                                               null,
                                              Settings.Smoke2Size) 
                    { DestinationBlendMode = Settings.Smoke2BlendMode };
                    WorldCoord t = new TexCoord((float)(Measure.HexTileWidth / 2.0), (float)(Measure.HexTileHeight / 2.0));//calc center.
                    t.y = 0;
                    var centerPosition = (WorldCoord)c + new WorldCoord(0, 3, 0) + t;
                    Manager.AddParticle(gameTime, (Vector3)centerPosition, emitter);
                }
            }

            // Each dead vehicle is keyed by "BurningSmoke" plus its unit name. All four of its
            // emitters share that name, so while any of them remains in the manager the HasEmitter
            // check stops a second set being added. Pieces that are not vehicles get no emitters.
            foreach (Piece p in Context.GameScene.DeadPieceManager)
            {
                string emitterName = "BurningSmoke" + p.UnitName;
                if (p.IsVehicle &&
                    !Manager.HasEmitter(x => x.Name == emitterName))
                {
                    AddSmokeColumn(gameTime, emitterName, p);
                }
            }
        }

        /// <summary>
        /// Adds four emitters at the piece's world position, all named emitterName and marked
        /// Unexpiring: one smoke column and three fire layers. The fire layers differ only in max
        /// age (1x, 2x and 3x FireMaxAge) and size (1x, 0.9x and 1.1x FireSize).
        /// </summary>
        void AddSmokeColumn(GameTime gameTime, string emitterName, Piece piece)
        {
            var emitter = new Emitter(emitterName,
                                      Settings.SmokeColumnName,
                                      piece.MapPos,
                                      "Particles/smokeColumnEffect",
                                      Settings.SmokeColumnNumber,
                                      Settings.SmokeColumnMaxAge,
                                      UpVelocitySmokeColumn,
                                      Settings.SmokeColumnSize) 
            { BlendFunction = Settings.SmokeColumnBlendFunction, Unexpiring = true };

            // Particles spawn at piece.WorldPos, while each emitter records piece.MapPos as its
            // map position.
            WorldCoord worldCoord = piece.WorldPos;
            Manager.AddParticle(gameTime, (Vector3)worldCoord, emitter);

            Emitter emitter2 = new Emitter(emitterName,
                                      Settings.FireName,
                                      piece.MapPos,
                                      "Particles/smokeColumnEffect",
                                      Settings.FireNumber,
                                      Settings.FireMaxAge,
                                      UpVelocityFire,
                                      Settings.FireSize)
            { Unexpiring = true };
            Manager.AddParticle(gameTime, (Vector3)worldCoord, emitter2);

            emitter2 = new Emitter(emitterName,
                                      Settings.FireName,
                                      piece.MapPos,
                                      "Particles/smokeColumnEffect",
                                      Settings.FireNumber,
                                      Settings.FireMaxAge*2,
                                      UpVelocityFire,
                                      Settings.FireSize * 0.9f)
            { Unexpiring = true };
            Manager.AddParticle(gameTime, (Vector3)worldCoord, emitter2);

            emitter2 = new Emitter(emitterName,
                                      Settings.FireName,
                                      piece.MapPos,
                                      "Particles/smokeColumnEffect",
                                      Settings.FireNumber,
                                      Settings.FireMaxAge*3,
                                      UpVelocityFire,
                                      Settings.FireSize * 1.1f)
            { Unexpiring = true };
            Manager.AddParticle(gameTime, (Vector3)worldCoord, emitter2);
        }

        /// <summary>
        /// Builds a smoke column and a single fire at any world point, converting that point to a
        /// MapCoord for the emitters' map position. The fixed names "BurningSmoke" and "Fire" are
        /// not tied to any piece.
        /// </summary>
        public void AddTestSmokeColumn(GameTime gameTime, WorldCoord worldCoord)
        {
            var emitter = new Emitter("BurningSmoke",
                                      Settings.SmokeColumnName,
                                      (MapCoord)worldCoord,
                                      "Particles/smokeColumnEffect",
                                      Settings.SmokeColumnNumber,
                                      Settings.SmokeColumnMaxAge,
                                      UpVelocitySmokeColumn,
                                      Settings.SmokeColumnSize)
            { BlendFunction = Settings.SmokeColumnBlendFunction, Unexpiring = true };
            
            Manager.AddParticle(gameTime, (Vector3)worldCoord, emitter);

            var emitter2 = new Emitter("Fire",
                                      Settings.FireName,
                                      (MapCoord)worldCoord,
                                      "Particles/smokeColumnEffect",
                                      Settings.FireNumber,
                                      Settings.FireMaxAge,
                                      UpVelocityFire,
                                      Settings.FireSize)
            { Unexpiring = true };
            Manager.AddParticle(gameTime, (Vector3)worldCoord, emitter2);
        }

        /// <summary>
        /// When NextFloat returns values in [0, 1), x and z fall in [-variance, variance) and y in
        /// [0, 0.2). The vector is then normalised and scaled, so its length is SmokeColumnHeight
        /// and only its direction varies. For example, with variance 0.1 and draws of 0.75, 0.5 and
        /// 0.5, the vector is (0.05, 0.1, 0), which normalises to about (0.447, 0.894, 0) and, with
        /// a height of 2, becomes about (0.894, 1.789, 0).
        /// </summary>
        static void UpVelocitySmokeColumn(out float x, out float y, out float z)
        {
            float variance = Settings.SmokeColumnXZVariance;
            x = FluffyRandGen.NextFloat() * variance * 2 - variance;
            y = FluffyRandGen.NextFloat() * 0.2f;
            z = FluffyRandGen.NextFloat() * variance * 2 - variance;
            Vector3 temp = new Vector3(x, y, z);
            temp.Normalize();
            temp *= Settings.SmokeColumnHeight;
            x = temp.X;
            y = temp.Y;
            z = temp.Z;
        }

        /// <summary>
        /// This follows the same scheme as UpVelocitySmokeColumn, but uses FireXZVariance and
        /// scales the vector to a length of FireHeight.
        /// </summary>
        static void UpVelocityFire(out float x, out float y, out float z)
        {
            float variance = Settings.FireXZVariance;
            x = FluffyRandGen.NextFloat() * variance * 2 - variance;
            y = FluffyRandGen.NextFloat() * 0.2f;
            z = FluffyRandGen.NextFloat() * variance * 2 - variance;
            Vector3 temp = new Vector3(x, y, z);
            temp.Normalize();
            temp *= Settings.FireHeight;
            x = temp.X;
            y = temp.Y;
            z = temp.Z;
        }
    }
}
