using Gorgon.Animation;
using Gorgon.Graphics.Core;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Components;

/// <summary>
/// A <see cref="SpriteAnimationComponent"/> for a <see cref="LitSpriteComponent"/> that keeps the normal and specular map
/// regions in step with the animated diffuse region.
/// </summary>
public class LitSpriteAnimationComponent
    : SpriteAnimationComponent
{
    #region Value Types.
    /// <summary>
    /// The lit controller: the maps share the diffuse region on their own array indices.
    /// </summary>
    private class LitController
        : SpriteComponentAnimController
    {
        #region Methods.
        /// <summary>
        /// Function to give the normal and specular maps the region of the diffuse texture.
        /// </summary>
        /// <param name="animObject">The lit sprite being animated.</param>
        private static void UpdateMaps(SpriteComponent animObject)
        {
            var sprite = (LitSpriteComponent)animObject;

            if (sprite.NormalTexture is not null)
            {
                sprite.NormalTexture.Region = sprite.DiffuseTexture.Region;
            }

            if (sprite.SpecularTexture is not null)
            {
                sprite.SpecularTexture.Region = sprite.DiffuseTexture.Region;
            }
        }

        /// <inheritdoc/>
        protected override void OnRectangleUpdate(GorgonTrackRegistration track, SpriteComponent animObject, RectangleF value)
        {
            base.OnRectangleUpdate(track, animObject, value);
            UpdateMaps(animObject);
        }

        /// <inheritdoc/>
        protected override void OnTexture2DUpdate(GorgonTrackRegistration track, SpriteComponent animObject, GorgonTexture2DView texture, RectangleF textureCoordinates, int textureArrayIndex)
        {
            base.OnTexture2DUpdate(track, animObject, texture, textureCoordinates, textureArrayIndex);
            UpdateMaps(animObject);
        }
        #endregion
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="LitSpriteAnimationComponent"/> class.
    /// </summary>
    /// <param name="sprite">The lit sprite that will be animated.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    public LitSpriteAnimationComponent(LitSpriteComponent sprite, SpriteAnimationData data, IMapResources resources)
        : base(sprite, data, resources) => Controller = new LitController();
    #endregion
}
