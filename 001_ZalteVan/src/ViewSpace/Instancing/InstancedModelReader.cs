/*
 * Content pipeline reader that builds a new InstancedModel from the reader stream, ignoring any
 * existing instance.
 */
using Microsoft.Xna.Framework.Content;

namespace ZalteVan.ViewSpace.Instancing
{
    public class InstancedModelReader : ContentTypeReader<InstancedModel>
    {
        protected override InstancedModel Read(ContentReader input, InstancedModel existingInstance)
        {
            return new InstancedModel(input);
        }
    }
}
