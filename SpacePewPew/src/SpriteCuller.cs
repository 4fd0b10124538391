using SpacePewPew.Components;
using Gorgon.Core;
using Gorgon.Memory;
using Gorgon.Renderers;
using static SpacePewPew.PewPew;

namespace SpacePewPew;

/// <summary>
/// Culls sprite components against a screen region, reusing one pooled array between calls so each
/// frame does not allocate.
/// </summary>
class SpriteCuller :
    IDisposable
{
    private readonly Gorgon2D _renderer;
    private SpriteComponent[] _spriteComponents = [];

    /// <summary>
    /// Grows the array only when it is too small; a larger array is kept as is, so its length can
    /// exceed the number of sprites in use.
    /// </summary>
    private static void AllocateArray<T>(int size, ref T[] components)
        where T : Component
    {
        if (components.Length != 0)
        {
            if (components.Length >= size)
            {
                return;
            }
            // The old array goes back to the pool before a larger one is rented, so only one
            // pooled array is held at a time.
            GorgonArrayPool<T>.SharedTiny.Return(components, true);
            components = [];
        }
        if (size > 0)
        {
            components = GorgonArrayPool<T>.SharedTiny.Rent(size);
        }
    }

    /// <summary>
    /// The returned span points into the pooled array and is only valid until the next call to Cull
    /// or Dispose.
    /// </summary>
    public Span<SpriteComponent> Cull(SharpDX.Rectangle screenRegion,
       IReadOnlyList<SpriteComponent> sprites)
    {
        // Camera screen dimensions is empty. This means nothing will be
        // rendered.
        if (screenRegion.IsEmpty)
        {
            return [];
        }

        if (sprites.Count == 0)
        {
            return [];
        }

        // The rented array may be longer than requested, so only the first actualSprites entries
        // hold results.
        AllocateArray(sprites.Count, ref _spriteComponents);

        if (_spriteComponents.Length == 0)
        {
            return [];
        }

        int actualSprites = 0;

        for (int i = 0; i < sprites.Count; ++i)
        {
            SpriteComponent component = sprites[i];

            // If we're not running under the editor, then skip.
            if ((!DesignTime)
                && ((!component.IsActive)
                || (!component.Entity.IsVisible)
                || (component.Tint.Alpha.EqualsEpsilon(0.0f))))
            {
                continue;
            }

            var sprite = component.Sprite;

            // If we cannot determine a screen rectangle (since the shader 
            // may have altered the bounds of the sprite via geometry
            // shaders), or the sprite will be off screen, then don't 
            // draw it.
            var bounds = _renderer.MeasureSprite(sprite).ToRectangle();

            // An empty measured bounds is treated as undrawable, as is a sprite outside the screen
            // region.
            if (bounds.IsEmpty || (!bounds.Intersects(screenRegion)))
            {
                continue;
            }

            _spriteComponents[actualSprites++] = component;
        }

        // Returns an empty span rather than a zero-length slice when every sprite was culled.
        return actualSprites == 0
            ? []
            : _spriteComponents.AsSpan(0, actualSprites);
    }

    public SpriteCuller(Gorgon2D renderer)
    {
        _renderer = renderer;
    }

    #region IDisposable
    public void Dispose()
    {
        // Only a rented array goes back to the pool; the empty one assigned at construction never
        // does.
        if (_spriteComponents.Length > 0)
        {
            GorgonArrayPool<SpriteComponent>.SharedTiny.Return(_spriteComponents, true);
        }
        _spriteComponents = [];
    }
    #endregion
}
