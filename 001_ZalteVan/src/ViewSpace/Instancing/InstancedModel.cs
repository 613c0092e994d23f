/*
 * Loads an instanced model from content and draws it once per instance. The constructor reads a
 * part count and then, for each part, its index count, vertex count, stride, vertex elements,
 * vertex buffer, index buffer and shared effect, and finally a Tag object; this order must match
 * the order in which the asset was written. DrawInstances walks the parts in turn. For each part
 * it binds the buffers and declaration, sets the per-frame effect parameters once, and issues one
 * indexed draw per instance and pass, using that instance's World and TintSway.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.Instancing
{
    /// <summary>
    /// A model read by InstancedModelReader and drawn once per instance, each copy with its own
    /// world matrix, tint and sway.
    /// </summary>
    public class InstancedModel
    {
        private class ModelPart
        {
            public int IndexCount;
            public int VertexCount;
            public int VertexStride;
            public VertexDeclaration VertexDeclaration;
            public VertexBuffer VertexBuffer;
            public IndexBuffer IndexBuffer;
            public Effect Effect;
        }

        private readonly List<ModelPart> ModelParts = new List<ModelPart>();

        public object Tag { get; private set; }

        public InstancedModel(ContentReader input)
        {
            int partCount = input.ReadInt32();
            for (int i = 0; i < partCount; i++)
            {
                var part = new ModelPart { IndexCount = input.ReadInt32(), VertexCount = input.ReadInt32(), VertexStride = input.ReadInt32() };
                VertexElement[] vertexElements = input.ReadObject<VertexElement[]>();
                part.VertexBuffer = input.ReadObject<VertexBuffer>();
                part.IndexBuffer = input.ReadObject<IndexBuffer>();
                // The effect is assigned through a fixup callback that the reader may run only
                // after the rest of the asset is read. The lambda captures this loop's part, so
                // each part receives its own effect.
                input.ReadSharedResource<Effect>(effect => part.Effect = effect);
                // Uses the vertex buffer's device, so the vertex buffer must already have been
                // read.
                part.VertexDeclaration = new VertexDeclaration(part.VertexBuffer.GraphicsDevice, vertexElements);
                ModelParts.Add(part);
            }
            Tag = input.ReadObject<object>();
        }

        public void DrawInstances(GameTime gameTime, InstancedSceneryWorldMatrixTintSway[] instances, Matrix[] instanceTransforms,
            Matrix view, Matrix projection, Vector3 lightDirection, float swayAmplitude)
        {
            foreach (ModelPart part in ModelParts)
            {
                GraphicsDevice device = part.VertexBuffer.GraphicsDevice;
                device.VertexDeclaration = part.VertexDeclaration;
                device.Vertices[0].SetSource(part.VertexBuffer, 0, part.VertexStride);
                device.Indices = part.IndexBuffer;

                Effect effect = part.Effect;
                // Selects the NoInstancing technique, so each instance costs its own draw call
                // instead of being batched.
                effect.CurrentTechnique = effect.Techniques[InstancingTechnique.NoInstancing.ToString()];
                effect.Parameters["View"].SetValue(view);
                effect.Parameters["Projection"].SetValue(projection);
                effect.Parameters["LightDirection"].SetValue(lightDirection);
                effect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
                effect.Parameters["SwayAmplitude"].SetValue(swayAmplitude);

                // Indexes instanceTransforms in step with instances, so it must be at least as
                // long as instances.
                for (int i = 0; i < instances.Length; i++)
                {
                    effect.Parameters["World"].SetValue(instanceTransforms[i]);
                    effect.Parameters["TintSway"].SetValue(instances[i].TintSway);
                    effect.Begin();
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        // IndexCount / 3 is the triangle count of a triangle list; for example, 36
                        // indices draw 12 triangles.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.VertexCount, 0, part.IndexCount / 3);
                        pass.End();
                    }
                    effect.End();
                }
            }
        }
    }
}
