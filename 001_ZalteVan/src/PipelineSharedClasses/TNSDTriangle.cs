/*
 * One triangle of a "TNSD" model mesh, in the mesh's own space, as held by its TNSDTag.
 */
using Microsoft.Xna.Framework;

namespace PipelineSharedClasses
{
    public class TNSDTriangle
    {
        public Vector3 P0;
        public Vector3 P1;
        public Vector3 P2;
    }
}
