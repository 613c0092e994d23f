/*
 * Draws a textured sky dome that follows the camera. Initialize must run before Draw: it loads the
 * dome model and cloud texture through the game's ContentManager service and caches the model's
 * absolute bone transforms. Draw gets the device and QuakeCamera from the game's services and
 * takes the camera position from the inverse of the view matrix. It then hands everything to
 * DrawSkyDome, which sets every mesh effect's matrices and texture before drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ViewSpace.Cameras;

namespace ZalteVan.ViewSpace.Skyboxes
{
    /// <summary>
    /// A textured dome centred on the camera, drawn behind everything: depth writes are off
    /// while it is drawn, so later drawing covers it.
    /// </summary>
    public class SkyBox
    {
        private const float DomeScale = 500f;

        private readonly Game Game;
        private Model SkyDome;
        private Texture2D CloudTexture;
        private Matrix[] BoneTransforms;

        public SkyBox(Game game)
        {
            Game = game;
        }

        public void Initialize()
        {
            var content = (ContentManager)Game.Services.GetService(typeof(ContentManager));
            SkyDome = content.Load<Model>(@"Models\Skyboxes\SkyDome");
            CloudTexture = content.Load<Texture2D>(@"Textures\Skyboxes\Clouds");
            BoneTransforms = new Matrix[SkyDome.Bones.Count];
            SkyDome.CopyAbsoluteBoneTransformsTo(BoneTransforms);
        }

        public void Draw(GameTime gameTime, Matrix viewMatrix)
        {
            var device = (GraphicsDevice)Game.Services.GetService(typeof(GraphicsDevice));
            var camera = (QuakeCamera)Game.Services.GetService(typeof(QuakeCamera));
            DrawSkyDome(device, viewMatrix, camera.ProjectionMatrix, Matrix.Invert(viewMatrix).Translation);
        }

        public void DrawSkyDome(GraphicsDevice device, Matrix viewMatrix, Matrix projectionMatrix, Vector3 cameraPosition)
        {
            device.RenderState.DepthBufferWriteEnable = false;
            // Row-vector order: each vertex is first moved down by 0.3, then scaled by 500 (so the
            // shift becomes 150 units), then moved to the camera. The dome therefore moves
            // whenever the camera does.
            Matrix world = Matrix.CreateTranslation(0, -0.3f, 0) * Matrix.CreateScale(DomeScale) * Matrix.CreateTranslation(cameraPosition);
            foreach (ModelMesh mesh in SkyDome.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = BoneTransforms[mesh.ParentBone.Index] * world;
                    effect.View = viewMatrix;
                    effect.Projection = projectionMatrix;
                    effect.TextureEnabled = true;
                    effect.Texture = CloudTexture;
                }
                mesh.Draw();
            }
            // Turns depth writes back on for whatever is drawn after the sky.
            device.RenderState.DepthBufferWriteEnable = true;
        }
    }
}
