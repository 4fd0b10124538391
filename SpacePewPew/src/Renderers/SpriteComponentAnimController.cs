using System.Numerics;
using Gorgon.Animation;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using SpacePewPew.Components;
using SpacePewPew.Entities;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Renderers;

/// <summary>
/// An animation controller used to control the animation data for the <see cref="SpriteComponent"/> data.
/// </summary>
internal class SpriteComponentAnimController
    : GorgonAnimationController<SpriteComponent>
{
    #region Variables.
    // Track for the sprite opacity.
    public static readonly GorgonTrackRegistration OpacityTrack = new("Opacity",
                                                                       "Opacity",
                                                                       AnimationTrackKeyType.Single,
                                                                       TrackInterpolationMode.Linear | TrackInterpolationMode.Spline
                                                                       );

    // Track for the angle of the sprite.
    public static readonly GorgonTrackRegistration AngleTrack = new("Angle",
                                                                     "Angle",
                                                                     AnimationTrackKeyType.Single,
                                                                     TrackInterpolationMode.Linear | TrackInterpolationMode.Spline
                                                                     );

    // Track for the texture region of the sprite.
    public static readonly GorgonTrackRegistration TextureCoordinatesTrack = new("TextureRegion",
                                                                                 "Texture Region",
                                                                                 AnimationTrackKeyType.Rectangle,
                                                                                 TrackInterpolationMode.None
                                                                                 );

    // Track for the texture array index on the sprite.
    public static readonly GorgonTrackRegistration TextureArrayIndexTrack = new("TextureArrayIndex",
                                                                                "Texture Array Index",
                                                                                AnimationTrackKeyType.Single,
                                                                                TrackInterpolationMode.None
                                                                                );

    // Track for the sprite tint.
    public static readonly GorgonTrackRegistration ColorTrack = new("Color",
                                                                     "Color",
                                                                     AnimationTrackKeyType.Color,
                                                                     TrackInterpolationMode.Linear | TrackInterpolationMode.Spline
                                                                     );

    // Track for the sprite anchor.
    public static readonly GorgonTrackRegistration AnchorTrack = new("Anchor",
                                                                      "Anchor",
                                                                      AnimationTrackKeyType.Vector2,
                                                                      TrackInterpolationMode.Linear | TrackInterpolationMode.Spline
                                                                      );

    // Track for the sprite scale.
    public static readonly GorgonTrackRegistration ScaleTrack = new("Scale",
                                                                     "Scale",
                                                                     AnimationTrackKeyType.Vector2,
                                                                     TrackInterpolationMode.Linear | TrackInterpolationMode.Spline
                                                                     );

    // Track for texture.
    public static readonly GorgonTrackRegistration TextureTrack = new("Texture",
                                                                       "Texture",
                                                                       AnimationTrackKeyType.Texture2D,
                                                                       TrackInterpolationMode.None
                                                                       );

    #endregion

    #region Methods.
    /// <summary>
    /// Function called to handle updates to one of the single value components of a sprite.
    /// </summary>
    /// <param name="track">The track that was updated with the new value.</param>
    /// <param name="animObject">The object being animated.</param>
    /// <param name="value">The new value.</param>
    protected override void OnSingleValueUpdate(GorgonTrackRegistration track, SpriteComponent animObject, float value)
    {
        // The cast truncates toward zero, so 2.9 becomes 2. The index is written to both the
        // sprite and the diffuse texture so the two stay in step.
        if (track.ID == TextureArrayIndexTrack.ID)
        {
            animObject.Sprite.TextureArrayIndex = animObject.DiffuseTexture.ArrayIndex = (int)value;
        }
        else if (track.ID == AngleTrack.ID)
        {
            // The angle goes straight onto the sprite.
            animObject.Sprite.Angle = value;
        }
        else if (track.ID == OpacityTrack.ID)
        {
            // Only alpha is replaced and RGB is kept. For example, a tint of (1, 0.5, 0, 1) with
            // opacity 0.25 becomes (1, 0.5, 0, 0.25). The Color track also writes Tint, so
            // whichever update runs later sets the alpha.
            animObject.Tint = new GorgonColor(animObject.Tint, value);
        }
    }

    /// <summary>
    /// Function called to handle updates to a <see cref="Vector2"/> value component of a sprite.
    /// </summary>
    /// <param name="track">The track that was updated with the new value.</param>
    /// <param name="animObject">The object being animated.</param>
    /// <param name="value">The new value.</param>
    protected override void OnVector2ValueUpdate(GorgonTrackRegistration track, SpriteComponent animObject, Vector2 value)
    {
        if (track.ID == AnchorTrack.ID)
        {
            // Anchor is set on the sprite, but scale is written to the component rather than the
            // sprite.
            animObject.Sprite.Anchor = value;
        }
        else if (track.ID == ScaleTrack.ID)
        {
            animObject.Scale = value;
        }
    }

    /// <summary>
    /// Function called to handle updates to a <see cref="Vector3"/> value component of a sprite.
    /// </summary>
    /// <param name="track">The track that was updated with the new value.</param>
    /// <param name="animObject">The object being animated.</param>
    /// <param name="value">The new value.</param>
    protected override void OnVector3ValueUpdate(GorgonTrackRegistration track, SpriteComponent animObject, Vector3 value)
    {
        // Just ignore this one, we don't have one.
    }

    /// <summary>
    /// Function called to handle updates to a <see cref="Vector4"/> value component of a sprite.
    /// </summary>
    /// <param name="track">The track that was updated with the new value.</param>
    /// <param name="animObject">The object being animated.</param>
    /// <param name="value">The new value.</param>
    protected override void OnVector4ValueUpdate(GorgonTrackRegistration track, SpriteComponent animObject, Vector4 value)
    {
    }

    /// <summary>
    /// Function called to handle updates to a <see cref="RectangleF"/> value component.
    /// </summary>
    /// <param name="track">The track that was updated with the new value.</param>
    /// <param name="animObject">The object being animated.</param>
    /// <param name="value">The new value.</param>
    protected override void OnRectangleUpdate(GorgonTrackRegistration track, SpriteComponent animObject, RectangleF value)
    {
        // Only the texture region track is handled; other rectangle tracks are ignored.
        if (track.ID != TextureCoordinatesTrack.ID)
        {
            return;
        }

        // The sprite and the diffuse texture get the same region, so they sample matching areas.
        animObject.DiffuseTexture.Region = animObject.Sprite.TextureRegion = value;
    }

    /// <summary>
    /// Function called to handle updates to a <see cref="GorgonColor"/> value component.
    /// </summary>
    /// <param name="track">The track that was updated with the new value.</param>
    /// <param name="animObject">The object being animated.</param>
    /// <param name="value">The new value.</param>
    protected override void OnColorUpdate(GorgonTrackRegistration track, SpriteComponent animObject, GorgonColor value)
    {
        if (track.ID != ColorTrack.ID)
        {
            return;
        }

        // This replaces the whole tint, including any alpha set by the Opacity track.
        animObject.Tint = value;
    }

    /// <summary>
    /// Function called to handle updates to a <see cref="GorgonTexture2DView"/>value component.
    /// </summary>
    /// <param name="track">The track that was updated with the new value.</param>
    /// <param name="animObject">The object being animated.</param>
    /// <param name="texture">The new texture.</param>
    /// <param name="textureCoordinates">The new texture coordinates.</param>
    /// <param name="textureArrayIndex">The new texture array index.</param>
    protected override void OnTexture2DUpdate(GorgonTrackRegistration track,
                                              SpriteComponent animObject,
                                              GorgonTexture2DView texture,
                                              RectangleF textureCoordinates,
                                              int textureArrayIndex
                                              )
    {
        if (track.ID != TextureTrack.ID)
        {
            return;
        }

        // A texture key carries its own region and array index. All three are applied together so
        // the new texture is never shown with the old region.
        animObject.Sprite.Texture = texture;
        animObject.DiffuseTexture.Region = animObject.Sprite.TextureRegion = textureCoordinates;
        animObject.DiffuseTexture.ArrayIndex = animObject.Sprite.TextureArrayIndex = textureArrayIndex;
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>Initializes a new instance of the <see cref="SpriteComponentAnimController"/> class.</summary>
    public SpriteComponentAnimController()
    {
        // Registers the tracks this controller handles. The update handlers above choose what to
        // do by comparing against these track IDs.
        RegisterTrack(OpacityTrack);
        RegisterTrack(AngleTrack);
        RegisterTrack(TextureCoordinatesTrack);
        RegisterTrack(TextureArrayIndexTrack);
        RegisterTrack(ColorTrack);
        RegisterTrack(TextureTrack);
        RegisterTrack(AnchorTrack);
        RegisterTrack(ScaleTrack);
    }
    #endregion
}
