using System.Numerics;
using Gorgon.Renderers;
using SharpDX;
using SpacePewPew.Components;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

namespace SpacePewPew.Entities;

/// <summary>
/// An entity representing a stellar body.
/// </summary>
public class Planet
    : TemplatedEntity<PlanetData>, IAabbEntity, ISpriteContainer
{
    #region Variables.
    // The data used to create this entity.
    private readonly PlanetData _data;

    // The resources to use to populate the entity.
    private readonly IMapResources _resources;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the position of this planet in the galaxy.
    /// </summary>
    /// <remarks>
    /// This is used to provide navigation between planets.
    /// </remarks>
    public Vector2 Coordinates
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the component for the radar signature.
    /// </summary>
    public PlanetRadarComponent Radar
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the planetary sprite component.
    /// </summary>
    public PlanetSpriteComponent PlanetSprite
    {
        get;
    }

    /// <summary>
    /// Property to return the atmosphere component.
    /// </summary>
    /// <remarks>
    /// This may not exist if the planet has no atmosphere.
    /// </remarks>
    public SpriteComponent? AtmosphereSprite
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the ring component.
    /// </summary>
    /// <remarks>
    /// This may not exist if the planet has no rings.
    /// </remarks>
    public PlanetRingComponent? PlanetaryRing
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the planet glow map component.
    /// </summary>
    /// <remarks>
    /// This may not exist if the planet has no glow maps.
    /// </remarks>
    public PlanetGlowMapComponent? PlanetGlowMap
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the AABB component.
    /// </summary>
    public AabbComponent Aabb
    {
        get;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to update the bouding box for this entity.
    /// </summary>
    /// <param name="renderer">The current renderer.</param>
    private void UpdateBoundingBoxes(Gorgon2D renderer)
    {
        // Each component's bounds are stored on its own and also joined into the overall box; the
        // glow map is not measured.
        RectangleF aabb = renderer.MeasureSprite(PlanetSprite.Sprite);
        Aabb.ComponentBounds[PlanetSprite] = aabb;

        if (AtmosphereSprite is not null)
        {
            RectangleF atmosAabb = renderer.MeasureSprite(AtmosphereSprite.Sprite);
            Aabb.ComponentBounds[AtmosphereSprite] = atmosAabb;
            aabb = RectangleF.Union(aabb, atmosAabb);
        }

        if (PlanetaryRing is not null)
        {
            RectangleF ringAabb = renderer.MeasureSprite(PlanetaryRing.Sprite);
            Aabb.ComponentBounds[PlanetaryRing] = ringAabb;
            aabb = RectangleF.Union(aabb, ringAabb);
        }

        Aabb.Bounds = aabb;
    }

    /// <summary>
    /// Function to update the atmosphere values with the current planet values.
    /// </summary>
    private void UpdateAtmosphereValues()
    {
        if (AtmosphereSprite is not null)
        {
            // The atmosphere shares the planet's position, anchor and depth; its size is the
            // planet size times the shader delta, e.g. 100 x 100 with delta (1.2, 1.2) gives 120 x
            // 120.
            AtmosphereSprite.Sprite.Position = PlanetSprite.Sprite.Position;
            AtmosphereSprite.Sprite.Size = new Size2F(PlanetSprite.Sprite.Size.Width * PlanetSprite.ShaderSettings.AtmosphereSizeDelta.X,
                                                    PlanetSprite.Sprite.Size.Height * PlanetSprite.ShaderSettings.AtmosphereSizeDelta.Y);
            AtmosphereSprite.Sprite.Anchor = PlanetSprite.Sprite.Anchor;
            AtmosphereSprite.Sprite.Scale = Transform.Scale;
            AtmosphereSprite.Sprite.Angle = Transform.Angle;
            AtmosphereSprite.Sprite.Depth = PlanetSprite.Sprite.Depth;
        }

        if (PlanetGlowMap is not null)
        {
            // The glow map shares the planet sprite's texture and region, so it always lines up
            // with the planet surface.
            PlanetGlowMap.Sprite.TextureRegion = PlanetSprite.Sprite.TextureRegion;
            PlanetGlowMap.Sprite.Texture = PlanetSprite.Sprite.Texture;
            PlanetGlowMap.Sprite.Position = PlanetSprite.Sprite.Position;
            PlanetGlowMap.Sprite.Size = PlanetSprite.Sprite.Size;
            PlanetGlowMap.Sprite.Anchor = PlanetSprite.Sprite.Anchor;
            PlanetGlowMap.Sprite.Scale = Transform.Scale;
            PlanetGlowMap.Sprite.Angle = Transform.Angle;
            PlanetGlowMap.Sprite.Depth = PlanetSprite.Sprite.Depth;
        }

        if (PlanetaryRing is null)
        {
            return;
        }

        GorgonSprite ringSprite = PlanetaryRing.Sprite;
        ringSprite.Angle = PlanetaryRing.Angle;
        ringSprite.Anchor = PlanetSprite.Sprite.Anchor;
        ringSprite.Position = PlanetSprite.Sprite.Position;
        // A ring scale of 2 on a 100 x 100 planet gives a 200 x 200 ring sprite.
        ringSprite.Size = new Size2F(PlanetSprite.Sprite.Size.Width * PlanetaryRing.RelativeScale,
                                                        PlanetSprite.Sprite.Size.Height * PlanetaryRing.RelativeScale);
        ringSprite.Scale = PlanetSprite.Sprite.Scale;
        // Upper corners sit behind the planet and lower corners in front (depth +0.1 and -0.1), so
        // the ring seems to pass around it.
        ringSprite.CornerOffsets.UpperLeft = new Vector3(PlanetSprite.Sprite.Size.Width * PlanetaryRing.UpperSpriteCorners.X,
                                                        PlanetSprite.Sprite.Size.Height * PlanetaryRing.UpperSpriteCorners.Y,
                                                        PlanetSprite.Sprite.Depth + 0.1f);
        ringSprite.CornerOffsets.UpperRight = new Vector3(PlanetSprite.Sprite.Size.Width * -PlanetaryRing.UpperSpriteCorners.X,
                                                        PlanetSprite.Sprite.Size.Height * PlanetaryRing.UpperSpriteCorners.Y,
                                                        PlanetSprite.Sprite.Depth + 0.1f);
        ringSprite.CornerOffsets.LowerLeft = new Vector3(PlanetSprite.Sprite.Size.Width * -PlanetaryRing.LowerSpriteCorners.X,
                                                        PlanetSprite.Sprite.Size.Height * PlanetaryRing.LowerSpriteCorners.Y,
                                                        PlanetSprite.Sprite.Depth - 0.1f);
        ringSprite.CornerOffsets.LowerRight = new Vector3(PlanetSprite.Sprite.Size.Width * PlanetaryRing.LowerSpriteCorners.X,
                                                        PlanetSprite.Sprite.Size.Height * PlanetaryRing.LowerSpriteCorners.Y,
                                                        PlanetSprite.Sprite.Depth - 0.1f);
    }

    /// <inheritdoc/>
    private protected override void OnEnabledChanged(bool state)
    {
        base.OnEnabledChanged(state);

        if (PlanetSprite.Shader is not null)
        {
            PlanetSprite.Shader.IsEnabled = state;
        }
        // The sprites are brought in line with the planet again whenever the enabled state
        // changes.
        UpdateAtmosphereValues();
    }

    /// <summary>
    /// Function to apply the transformation to the render renderer.
    /// </summary>
    /// <param name="renderer">The renderer to alter.</param>
    /// <param name="camera">The camera used to project the renderer's transformations.</param>
    protected override void OnApplyTransform(Gorgon2D renderer, Camera camera)
    {
        // The planet sprite is placed first, since the atmosphere, glow and ring copy its values,
        // and bounds are measured only after all have moved.
        PlanetSprite.Sprite.ApplyTransform(Transform, camera, PlanetSprite.Size);
        UpdateAtmosphereValues();
        UpdateBoundingBoxes(renderer);
    }

    /// <inheritdoc/>
    protected override void OnUpdateFromTemplate(PlanetData newData)
    {
        Radar.UpdateFromTemplate(newData.Radar);
        PlanetSprite.UpdateFromTemplate(newData.PlanetSprite, _resources);

        // Each optional part follows the template: removed when absent there, created when new,
        // otherwise updated in place.
        if (newData.PlanetRingSprite is null)
        {
            PlanetaryRing = null;
        }
        else if (PlanetaryRing is null)
        {
            // The template data is copied before use so the component does not share it with the
            // template.
            PlanetaryRing = PlanetRingComponent.Create(this, new PlanetRingData(newData.PlanetRingSprite), _resources);
        }
        else
        {
            PlanetaryRing.UpdateFromTemplate(newData.PlanetRingSprite, _resources);
        }

        if (newData.AtmosphereSprite is null)
        {
            AtmosphereSprite = null;
        }
        else if (AtmosphereSprite is null)
        {
            AtmosphereSprite = SpriteComponent.Create(this, new SpriteComponentData(newData.AtmosphereSprite), _resources);
        }
        else
        {
            AtmosphereSprite.UpdateFromTemplate(newData.AtmosphereSprite, _resources);
        }

        if (newData.PlanetGlowMap is null)
        {
            PlanetGlowMap = null;
            return;
        }

        if (PlanetGlowMap is null)
        {
            PlanetGlowMap = PlanetGlowMapComponent.Create(this, new PlanetGlowMapData(newData.PlanetGlowMap), _resources);
            return;
        }

        PlanetGlowMap.UpdateFromTemplate(newData.PlanetGlowMap, _resources);
    }

    /// <summary>
    /// Function to clone this entity.
    /// </summary>
    /// <param name="name">The name for the entity.</param>
    /// <returns>The new entity instance.</returns>
    protected override Entity OnClone(string name) => new Planet(name, new PlanetData(_data), _resources);

    /// <summary>
    /// Function to gather the sprites for a space scene.
    /// </summary>
    /// <param name="components">The list of sprite components.</param>
    void ISpriteContainer.GatherSpriteComponents(List<SpriteComponent> components)
    {
        components.Add(PlanetSprite);

        if (AtmosphereSprite is not null)
        {
            components.Add(AtmosphereSprite);
        }

        if (PlanetaryRing is not null)
        {
            components.Add(PlanetaryRing);
        }

        if (PlanetGlowMap is not null)
        {
            components.Add(PlanetGlowMap);
        }
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="Planet"/> class.
    /// </summary>
    /// <param name="name">The name of the entity.</param>
    /// <param name="data">The data for the entity.</param>
    /// <param name="resources">The resources to populate this entity.</param>
    internal Planet(string name, PlanetData data, IMapResources resources)
        : base(name, data)
    {
        _data = data;
        _resources = resources;

        Aabb = new AabbComponent(this);

        PlanetSprite = PlanetSpriteComponent.Create(this, data.PlanetSprite, resources);

        Radar = new PlanetRadarComponent(this, data.Radar);
        // Set once from the starting transform; later moves do not change it.
        Coordinates = Transform.Position.ToVector2();

        if (data.PlanetRingSprite is not null)
        {
            PlanetaryRing = PlanetRingComponent.Create(this, data.PlanetRingSprite, resources);
        }
        
        if (data.PlanetGlowMap is not null)
        {
            PlanetGlowMap = PlanetGlowMapComponent.Create(this, data.PlanetGlowMap, resources);
        }
        
        // The atmosphere is created last, so returning early here skips only it.
        if (data.AtmosphereSprite is null)
        {
            return;
        }

        AtmosphereSprite = SpriteComponent.Create(this, data.AtmosphereSprite, resources);
    }
    #endregion
}
