/*
 * One triangle of a model mesh, in the mesh's own space. The content pipeline stores an array of
 * them in ModelMesh.Tag; the game uses it for ray picking and to find a model's lowest point.
 */
using Microsoft.Xna.Framework;

namespace TrianglePipeline
{
    public class Triangle
    {
        public Vector3 P0;
        public Vector3 P1;
        public Vector3 P2;
    }
}
