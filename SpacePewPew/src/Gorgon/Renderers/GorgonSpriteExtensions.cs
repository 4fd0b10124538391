/*
 * Copies an entity's transform onto a Gorgon sprite, projecting its position through the camera
 * and scaling its size with the camera.
 */
using System.Numerics;
using SharpDX;
using SpacePewPew.Components;
using SpacePewPew.Entities;

namespace Gorgon.Renderers;

internal static class GorgonSpriteExtensions
{
    public static void ApplyTransform(this GorgonSprite sprite, TransformComponent transform, Camera camera, Size2 size)
    {
        System.Numerics.Vector4 origin = camera.Project(transform.Position, transform.Parallax);

        sprite.Position = origin.ToVector2();
        sprite.Anchor = transform.Anchor;
        sprite.Scale = transform.Scale;
        sprite.Angle = transform.Angle;
        sprite.Depth = transform.Position.Z;
        // Size grows with both resolution and camera scale: 64x32 at ResolutionScale 2 and camera
        // scale (1, 1.5) gives 128x96.
        sprite.Size = new Size2F(size.Width * camera.ResolutionScale * camera.Transform.Scale.X,
            size.Height * camera.ResolutionScale * camera.Transform.Scale.Y);
    }
}
