using System;
using ZalteVan.DORVADEX;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.Controllers.Reports;

namespace ZalteVan.ModelSpace.Map.TerrainStuff
{

    public class TerrainShadow
    {
        public static Subject ShadowBuilderSubject = new Subject();

        Application.ZalteVan zalteVan;

        readonly GameScene GameScene;
        public Texture2D shadowMap { get; private set; }

        const int ShadowMapWidth = 512;
        const int ShadowMapHeight = 512;

        public WorldCoord dLightVector { get; set; }
        Terrain terrain;
        IHexMap hexMap;
        GraphicsDevice device;

        public TerrainShadow(Application.ZalteVan _zalteVan, GameScene gameScene)
        {
            zalteVan = _zalteVan;
            GameScene = gameScene;
        }

        public void Initialize()
        {
            GraphicsDevice device = zalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            Texture2D tex = new Texture2D(device, 512, 512);
            Color[] data = new Color[512 * 512];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }

            tex.SetData<Color>(data);
            shadowMap = tex;
        }

        public void LoadContent(GraphicsDevice device, ContentManager Content)
        {

        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(GameScene scene, GameTime gameTime,QuakeCamera fpsCam, GraphicsDevice device)
        {

        }

        public void SetParametersForBuildShadowMap(Terrain _terrain, IHexMap _hexMap, GraphicsDevice _device)
        {
            terrain = _terrain;
            hexMap = _hexMap;
            device = _device;

        }

        public void BuildShadowMap()
        {
            Texture2D tex = new Texture2D(device, ShadowMapWidth, ShadowMapHeight);
            Color[] data = new Color[ShadowMapWidth * ShadowMapHeight];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }

            device.Textures[0] = null;
            device.Indices = null;
            device.Vertices[0].SetSource(null, 0, 0);

            // do terrain
            int xmult = terrain.OverlayTexture.Width / ShadowMapWidth;
            float hmWidth = terrain.HeightMapWidth;
            float hmHeight = terrain.HeightMapHeight;
            int it;
            for (it = 0; it < 7; it++)
            {
                ShadowBuilderSubject.Report(new ObserverMsg() { DoClear = true });
                ShadowBuilderSubject.Report(Properties.Resources.TerrainShadow_BuildShadowMap_Building_Shadow_Map);
               

                ShadowBuilderSubject.Report(it.ToString() + " / " + (7).ToString() );

                
                Vector3 dir = GameScene.Scenario.SkyLightDirection;
                switch (it)
                {
                    case 0:
                        break;
                    case 1:
                        dir = Vector3.Transform(dir, Matrix.CreateRotationY(MathHelper.ToRadians(15)));
                        break;
                    case 2:
                        dir = Vector3.Transform(dir, Matrix.CreateRotationX(MathHelper.ToRadians(15)));
                        break;
                    case 3:
                        dir = Vector3.Transform(dir, Matrix.CreateRotationX(MathHelper.ToRadians(15)));
                        dir = Vector3.Transform(dir, Matrix.CreateRotationY(MathHelper.ToRadians(15)));
                        break;
                    case 4:
                        dir = Vector3.Transform(dir, Matrix.CreateRotationY(MathHelper.ToRadians(30)));
                        break;
                    case 5:
                        dir = Vector3.Transform(dir, Matrix.CreateRotationX(MathHelper.ToRadians(30)));
                        break;
                    case 6:
                        dir = Vector3.Transform(dir, Matrix.CreateRotationX(MathHelper.ToRadians(30)));
                        dir = Vector3.Transform(dir, Matrix.CreateRotationY(MathHelper.ToRadians(30)));
                        break;
                }
                float scale = 4;
                dLightVector = (WorldCoord)(new Vector3(-dir.X * hmWidth / ShadowMapWidth, -dir.Y * hmWidth / ShadowMapWidth, -dir.Z * hmWidth / ShadowMapWidth) * scale);

                for (int xx = 0; xx < ShadowMapWidth; xx++)
                {
                    for (int zz = 0; zz < ShadowMapHeight; zz++)
                    {
                        float x = xx * hmWidth / ShadowMapWidth;
                        float z = -zz * hmHeight / ShadowMapHeight;
                        WorldCoord pos = (WorldCoord)new Vector3(x, 0, z);
                        float height = terrain.GetExactHeightAt(pos);

                        pos = (WorldCoord)new Vector3(x, height, z);
                        for (int sample = 0; sample < ShadowMapWidth; sample++)
                        {
                            if (pos.y < terrain.GetExactHeightAt(pos))
                            {
                                data[xx + zz * ShadowMapWidth].R -= ((18 ));
                                data[xx + zz * ShadowMapWidth].G -= ((18));
                                data[xx + zz * ShadowMapWidth].B -= ((18)); 
                                break;
                            }
                            pos += dLightVector;


                            if (pos.y >= 100) break;
                            
                        }
                    }
                }
            }

            tex.SetData<Color>(data);

            if (shadowMap != null)
                shadowMap.Dispose();
            shadowMap = tex;
#if (!XBOX360)

            if (hexMap.HexMapFilename != null)
            {

                var folder = (Environment.CurrentDirectory + @"\" + @"Maps\");
                var filename = hexMap.HexMapFilename.Replace(".hexmap",".shadow");

                try
                {
                    
                    shadowMap.Save(folder + filename, ImageFileFormat.Png);
                    
                }
                catch (Exception exception)
                {
                    System.Windows.Forms.MessageBox.Show(exception.Message);
                }

            }

#endif

        }

        public bool Load(GraphicsDevice device, string filename)
        {
            
            try
            {
                shadowMap = Texture2D.FromFile(device, filename);

                return true;

            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(exception.Message);
                return false;
            }

        }
    }

}
