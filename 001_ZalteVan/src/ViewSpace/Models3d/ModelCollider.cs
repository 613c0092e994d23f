using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Drawers;
using TrianglePipeline;
using PipelineSharedClasses;
using System.Collections.Generic;

namespace ZalteVan.ViewSpace.Models3d
{
    static class ModelCollider
    {
        // Returns the first visible piece whose flavor model is hit by the mouse ray, or null
        public static Piece PickPieceFromList(IEnumerable<Piece> list, MouseState mouseState, GraphicsDevice device, QuakeCamera fpsCam)
        {
            Vector3 nearSource = new Vector3(mouseState.X, mouseState.Y, 0f);
            Vector3 farSource = new Vector3(mouseState.X, mouseState.Y, 1f);

            Matrix world = Matrix.Identity;
            Vector3 nearPoint = device.Viewport.Unproject(nearSource, fpsCam.ProjectionMatrix, fpsCam.ViewMatrix, world);
            Vector3 farPoint = device.Viewport.Unproject(farSource, fpsCam.ProjectionMatrix, fpsCam.ViewMatrix, world);

            Vector3 direction = farPoint - nearPoint;
            direction.Normalize();

            Ray mouseRay = new Ray(nearPoint, direction);

            foreach (var piece in list)
            {
                if (!piece.HumanVisible)
                {
                    continue;
                }

                foreach (var flav in piece.FlavorHolder.FlavorModelList)
                {
                    if (flav.SuperModel.ModelAnimator != null && flav.SuperModel.ModelAnimator.IsDead())
                    {
                        continue;
                    }
                    if (flav.SuperModel.ModelRayCollision(
                        PieceDrawer.ScaleMatrixForPiece(false, piece.Carrier) * flav.ParentMatrix * piece.WorldMatrix, mouseRay))
                    {
                        return piece;
                    }
                }

            }
            return null;
        }

        // Returns true if the ray has hit any of the triangles
        // in the model, false otherwise
        private static bool ModelRayCollision(Model model, Matrix modelWorld, Ray ray)
        {
            if (model == null)
            {
                return false;
            }

            // Go through all bones
            Matrix[] modelTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            foreach (ModelMesh modelMeshes in model.Meshes)
            {
                Matrix worldMatrix = modelTransforms[modelMeshes.ParentBone.Index] * modelWorld;

                // Check Triangle Array
                if (modelMeshes.Tag is Triangle[])
                {
                    Triangle[] triangleArray = modelMeshes.Tag as Triangle[];

                    // The ray is transformed by the inverse. This way, we don't have
                    // to transform all the model's vertices, just the single ray.
                    // Of course, the transformation is saved so the collision 
                    // position can be found.
                    Matrix inverseWorldMatrix = Matrix.Invert(worldMatrix);
                    Vector3 transformedRayOrigin = Vector3.Transform(ray.Position, inverseWorldMatrix);
                    Vector3 rayEnd = ray.Position + ray.Direction;
                    Vector3 transformedRayDirection = Vector3.Transform(rayEnd, inverseWorldMatrix);

                    Ray transformedRay = new Ray(transformedRayOrigin, transformedRayDirection - transformedRayOrigin);

                    // Check every triangle in the mesh against the ray.
                    foreach (Triangle tri in triangleArray)
                    {

                        Plane p = new Plane(tri.P0, tri.P1, tri.P2);

                        float r = ModelCollider.RayPlaneIntersection(transformedRay, p);

                        Vector3 collisionPosition = transformedRay.Position + r * transformedRay.Direction;

                        if (ModelCollider.PointInsideTriangle(tri.P0,
                           tri.P1,
                           tri.P2,
                           collisionPosition))
                        {
                            return true;
                        }

                    }    // end foreach tri in triangleArray
                }

                // Check Triangle Array
                if (modelMeshes.Tag is TNSDTag)
                {
                    TNSDTag tnsd = modelMeshes.Tag as TNSDTag;

                    TNSDTriangle[] triArray = tnsd.Triangles;

                    // The ray is transformed by the inverse. This way, we don't have
                    // to transform all the model's vertices, just the single ray.
                    // Of course, the transformation is saved so the collision 
                    // position can be found.
                    Matrix inverseWorldMatrix = Matrix.Invert(worldMatrix);
                    Vector3 transformedRayOrigin = Vector3.Transform(ray.Position, inverseWorldMatrix);
                    Vector3 rayEnd = ray.Position + ray.Direction;
                    Vector3 transformedRayDirection = Vector3.Transform(rayEnd, inverseWorldMatrix);

                    Ray transformedRay = new Ray(transformedRayOrigin, transformedRayDirection - transformedRayOrigin);

                    // Check every triangle in the mesh against the ray.
                    foreach (TNSDTriangle tri in triArray)
                    {

                        Plane p = new Plane(tri.P0, tri.P1, tri.P2);

                        float r2 = ModelCollider.RayPlaneIntersection(transformedRay, p);

                        Vector3 collisionPosition = transformedRay.Position + r2 * transformedRay.Direction;

                        if (ModelCollider.PointInsideTriangle(tri.P0,
                           tri.P1,
                           tri.P2,
                           collisionPosition))
                        {
                            return true;
                        }

                    }    // end foreach tri in triArray
                }

            }    // end foreach meshes in modelMeshHolder
      
            // No collision found, the ray missed the mesh.
            return false;
        }

        public static float RayPlaneIntersection(Ray ray, Plane plane)
        {
            float a = -plane.DotNormal(ray.Position);

            float numerator = a - plane.D;

            float denominator = Vector3.Dot(plane.Normal, ray.Direction);

            float t = numerator / denominator;

            return t;
        }

        public static bool PointInsideTriangle(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 point)
        {
            //  check if the point is a NaN value
            if (point.X != point.X)
            {
                return false;
            }

            Vector3 s = point - p0;
            Vector3 e1 = p1 - p0;

            Vector3 cross1 = Vector3.Cross(s, e1);

            s = point - p1;
            e1 = p2 - p1;

            Vector3 cross2 = Vector3.Cross(s, e1);

            s = point - p2;
            e1 = p0 - p2;

            Vector3 cross3 = Vector3.Cross(s, e1);

            return (ModelCollider.CompareSigns(cross1, cross2) &&
                    ModelCollider.CompareSigns(cross1, cross3));
        }

        // This function compares the sign of two three-dimensional vectors by dotting them together
        private static bool CompareSigns(Vector3 first, Vector3 second)
        {
            float dotProd = Vector3.Dot(first, second);
            return (dotProd > 0);
        }
    }
}
