/*
 * The ModelMesh.Tag the content pipeline gives the meshes of "TNSD" models: their triangles, used
 * for ray picking.
 */
namespace PipelineSharedClasses
{
    public class TNSDTag
    {
        public TNSDTriangle[] Triangles;
    }
}
