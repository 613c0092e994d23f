/*
 * Holds one process-wide factory that builds the terrain and the machine factory. Instance stays
 * null until an InitializeGameFactory overload runs. The overload that takes an instance lets a
 * subclass override the virtual Make methods, and callers then get that subclass's objects.
 */
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using Microsoft.Xna.Framework;

namespace ZalteVan.Application
{
 
    public class GameFactory
    {
        private static GameFactory m_Instance;

        public static GameFactory Instance
        {
            get
            {
                return m_Instance;
            }
        }

        public static void InitializeGameFactory()
        {
            m_Instance = new GameFactory();
        }

        public static void InitializeGameFactory(GameFactory gameFactory)
        {
            m_Instance = gameFactory;
        }

        public virtual Terrain MakeTerrain(ZalteVan zalteVan, GameScene gameScene, GraphicsDeviceManager gdm)
        {
            return new Terrain(zalteVan, gameScene, gdm);
        }

        public virtual MachineFactory MakeMachineFactory()
        {
            return new CohMachineFactory();
        }
    }
}
