/*
 * Builds a fixed view matrix from a position, a target and an up vector, plus a 45-degree
 * perspective projection with near and far planes at 1 and 100, whose aspect ratio is taken once
 * from the window's client size at construction; Initialize and Update only defer to the base
 * component.
 */
using Microsoft.Xna.Framework;

namespace ZalteVan.ViewSpace.Cameras
{
    public class Camera : GameComponent
    {
        public Matrix view { get; protected set; }
        public Matrix projection { get; protected set; }

        public Camera(Game game, Vector3 pos, Vector3 target, Vector3 up)
            : base(game)
        {
            this.view = Matrix.CreateLookAt(pos, target, up);
                // note, doevents must be called to resize window	
            this.projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4,
                (float)this.Game.Window.ClientBounds.Width /
                (float) this.Game.Window.ClientBounds.Height, 1, 100);
        }


        public override void Initialize()
        {

            base.Initialize();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
