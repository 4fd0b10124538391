/*
 * Builds a ship entity from ShipData. The entity always has a hull sprite, a configuration, a
 * status and a bounding box, and may also have shields, lights, an engine and displacement
 * sprites. On each transform pass the hull sprite is positioned first, and the active extra
 * sprites copy its placement; the engine is also re-anchored to sit against the hull. The pass
 * then re-measures the bounds. A template update keeps, creates or drops each optional component
 * to match the new data, then rebuilds the animations, which are bound to components by name. The
 * animation data is copied into the ship's own data so that a clone starts with it.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Gorgon.Graphics;
using Gorgon.Renderers;
using SpacePewPew.Components;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Entities;

public class Ship
    : TemplatedEntity<ShipData>, IAabbEntity, ISpriteContainer, IAnimationContainer
{
    #region Variables
    /// <summary>
    /// The data this ship was built from; OnUpdateFromTemplate replaces its Animations array, and
    /// OnClone copies it to build a clone.
    /// </summary>
    private readonly ShipData _data;
    
    /// <summary>
    /// The live list that Animations returns; both UpdateSpriteAnimations and the Animations setter
    /// refill it in place.
    /// </summary>
    private readonly List<SpriteAnimationComponent> _animComponents = [];

    private readonly IMapResources _resources;

    /// <summary>
    /// The engine sprite's anchor as loaded from its template. OnApplyTransform overwrites
    /// EngineSprite.Sprite.Anchor every pass, so the offset is worked out from this stored value
    /// rather than from the sprite's current anchor.
    /// </summary>
    private Vector2 _engineAnchor;
    #endregion

    #region Properties
    /// <summary>
    /// The component that stores information about the ship.
    /// </summary>
    public ShipStatusComponent Status
    {
        get;
    }
    
    /// <summary>
    /// The main visible sprite for the ship.
    /// </summary>
    public LitSpriteComponent ShipSprite
    {
        get;
    }
    
    /// <summary>
    /// The axis aligned bounding box for the ship.
    /// </summary>
    public AabbComponent Aabb
    {
        get;
    }
    
    /// <summary>
    /// A sprite that represents the lighting sprite for the ship.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This can be <b>null</b>.
    /// </para>
    /// </remarks>
    public SpriteComponent LightsSprite
    {
        get;
        private set;
    }
    
    /// <summary>
    /// A sprite that represents the engine component for the ship.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This can be <b>null</b>.
    /// </para>
    /// <para>
    /// The engine sprite is used to provide acceleration status via its animations.
    /// </para>
    /// </remarks>
    public SpriteComponent EngineSprite
    {
        get;
        private set;
    }
    
    /// <summary>
    /// A sprite that represents the displacement of the ship.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This can be <b>null</b>.
    /// </para>
    /// </remarks>
    public DisplacementSpriteComponent DisplaceSprite
    {
        get;
        private set;
    }
    
    /// <summary>
    /// The configuration component for the ship.
    /// </summary>
    public ShipConfigurationComponent ShipConfiguration
    {
        get;
        private set;
    }
    
    /// <summary>
    /// A sprite that represents the optional shields of the ship.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This can be <b>null</b>.
    /// </para>
    /// </remarks>
    public ShieldComponent Shields
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the animations attached to this object.
    /// </summary>
    public IReadOnlyList<SpriteAnimationComponent> Animations
    {
        get => _animComponents;
        // Clears and refills the existing list rather than swapping it, so any reference already
        // taken from the getter sees the new contents.
        set
        {
            _animComponents.Clear();
            _animComponents.AddRange(value);
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Measures each active sprite, stores its rectangle in ComponentBounds keyed by that
    /// component, and unions the rectangles into Aabb.Bounds. Inactive sprites are skipped and
    /// their ComponentBounds entries are left untouched. Shields are never measured, so they never
    /// widen the bounds.
    /// </summary>
    private void UpdateBoundingBoxes(Gorgon2D renderer)
    {
        // Starts as empty. The first active sprite's bounds replace it, so an inactive hull does
        // not pull the origin into the union.
        RectangleF calculatedBounds = RectangleF.Empty;

        if (ShipSprite.IsActive)
        {
            RectangleF shipBounds = renderer.MeasureSprite(ShipSprite.Sprite);
            Aabb.ComponentBounds[ShipSprite] = calculatedBounds = shipBounds;
        }

        if ((LightsSprite is not null) && (LightsSprite.IsActive))
        {
            RectangleF lightBounds = renderer.MeasureSprite(LightsSprite.Sprite);
            Aabb.ComponentBounds[LightsSprite] = lightBounds;
            calculatedBounds = calculatedBounds.IsEmpty ? lightBounds : RectangleF.Union(calculatedBounds, lightBounds);
        }

        if ((EngineSprite is not null) && (EngineSprite.IsActive))
        {
            RectangleF engineBounds = renderer.MeasureSprite(EngineSprite.Sprite);
            Aabb.ComponentBounds[EngineSprite] = engineBounds;
            calculatedBounds = calculatedBounds.IsEmpty ? engineBounds : RectangleF.Union(calculatedBounds, engineBounds);
        }

        if ((DisplaceSprite is not null) && (DisplaceSprite.IsActive))
        {
            RectangleF displaceBounds = renderer.MeasureSprite(DisplaceSprite.Sprite);
            Aabb.ComponentBounds[DisplaceSprite] = displaceBounds;
            calculatedBounds = calculatedBounds.IsEmpty ? displaceBounds : RectangleF.Union(calculatedBounds, displaceBounds);
        }

        // Stays RectangleF.Empty when no measured sprite is active.
        Aabb.Bounds = calculatedBounds;
    }

    /// <summary>
    /// The hull sprite has to be transformed first, because every optional sprite below copies its
    /// position, scale, angle and depth.
    /// </summary>
    protected override void OnApplyTransform(Gorgon2D renderer, Camera camera)
    {
        // Update our rendering data.
        ShipSprite.Sprite.ApplyTransform(Transform, camera, ShipSprite.Size);

        if ((Shields is not null) && (Shields.IsActive))
        {
            Shields.Sprite.Position = ShipSprite.Sprite.Position;
            Shields.Sprite.Size = ShipSprite.Sprite.Size;
            Shields.Sprite.Scale = ShipSprite.Sprite.Scale;
            Shields.Sprite.Angle = ShipSprite.Sprite.Angle;
            Shields.Sprite.Anchor = ShipSprite.Sprite.Anchor;
            // The shields sit 0.1 below the hull's depth and the engine 0.1 above it, so the two
            // always fall on opposite sides of the hull, while the lights and displacement sprites
            // share the hull's depth.
            Shields.Sprite.Depth = ShipSprite.Sprite.Depth - 0.1f;
        }

        if ((LightsSprite is not null) && (LightsSprite.IsActive))
        {
            LightsSprite.Sprite.Position = ShipSprite.Sprite.Position;
            LightsSprite.Sprite.Size = ShipSprite.Sprite.Size;
            LightsSprite.Sprite.Scale = ShipSprite.Sprite.Scale;
            LightsSprite.Sprite.Angle = ShipSprite.Sprite.Angle;
            LightsSprite.Sprite.Anchor = ShipSprite.Sprite.Anchor;
            LightsSprite.Sprite.Depth = ShipSprite.Sprite.Depth;
        }

        if ((EngineSprite is not null) && (EngineSprite.IsActive))
        {
            EngineSprite.Sprite.Position = ShipSprite.Sprite.Position;
            // The engine keeps its own component size rather than the hull's. Its scale is its
            // component scale times the hull scale; for example, 0.5 times 2 gives 1.
            EngineSprite.Sprite.Size = EngineSprite.Size.ToSize2F();
            EngineSprite.Sprite.Scale = EngineSprite.Scale * ShipSprite.Sprite.Scale;
            // Because the engine sprite may have a larger than normal size, we have to reposition the
            // sprite near the anchor position.
            float offsetFromBottom = (ShipSprite.Sprite.ScaledSize.Height * ShipSprite.Sprite.Anchor.Y -
                                      EngineSprite.Sprite.ScaledSize.Height * _engineAnchor.Y)
                                     // Account for that.
                                     / EngineSprite.Sprite.ScaledSize.Height;
            EngineSprite.Sprite.Angle = ShipSprite.Sprite.Angle;
            EngineSprite.Sprite.Depth = ShipSprite.Sprite.Depth + 0.1f;
            // Size and Scale are set above before ScaledSize is read, so the offset uses this
            // pass's values. Example: a hull with scaled height 64 and anchor Y 0.5 gives 32; an
            // engine with scaled height 32 and stored anchor Y 0.5 gives 16; (32 − 16) / 32 = 0.5,
            // so the anchor Y becomes −0.5. X keeps the stored anchor's X.
            EngineSprite.Sprite.Anchor = new Vector2(_engineAnchor.X, -offsetFromBottom);
        }

        if ((DisplaceSprite is not null) && (DisplaceSprite.IsActive))
        {
            DisplaceSprite.Sprite.Position = ShipSprite.Sprite.Position;
            DisplaceSprite.Sprite.Size = ShipSprite.Sprite.Size;
            DisplaceSprite.Sprite.Scale = ShipSprite.Sprite.Scale;
            DisplaceSprite.Sprite.Angle = ShipSprite.Sprite.Angle;
            DisplaceSprite.Sprite.Anchor = ShipSprite.Sprite.Anchor;
            DisplaceSprite.Sprite.Depth = ShipSprite.Sprite.Depth;
        }

        // Adjust our bounds.
        UpdateBoundingBoxes(renderer);
    }
    
    /// <summary>
    /// Rebuilds the animation list from scratch. Each entry is bound to the component named by its
    /// SpriteComponent. The hull uses the lit animation type. Names that match no case are dropped
    /// without a message.
    /// </summary>
    private void UpdateSpriteAnimations(IReadOnlyList<SpriteAnimationData> animations)
    {
        _animComponents.Clear();

        for (int i = 0; i < animations.Count; ++i)
        {
            SpriteAnimationData anim = animations[i];

            switch (anim.SpriteComponent)
            {
                case "ShipSprite":
                    _animComponents.Add(new LitSpriteAnimationComponent(ShipSprite, anim, _resources));
                    break;
                case "EngineSprite":
                    if (EngineSprite is null)
                    {
                        // Inside the switch, continue moves on to the next animation, so an
                        // animation aimed at an optional sprite the ship lacks is skipped.
                        continue;
                    }
                    _animComponents.Add(new SpriteAnimationComponent(EngineSprite, anim, _resources));
                    break;
                case "LightsSprite":
                    if (LightsSprite is null)
                    {
                        continue;
                    }
                    _animComponents.Add(new SpriteAnimationComponent(LightsSprite, anim, _resources));
                    break;
                case "DisplaceSprite":
                    if (DisplaceSprite is null)
                    {
                        continue;
                    }
                    _animComponents.Add(new SpriteAnimationComponent(DisplaceSprite, anim, _resources));
                    break;
            }
        }
        
    }

    /// <summary>
    /// The order matters here. The configuration is updated before Status reads MaxHull, each
    /// optional component is settled before the animations are rebound, and the engine anchor is
    /// re-read after the engine is created or updated.
    /// </summary>
    protected override void OnUpdateFromTemplate(ShipData newData)
    {
        // If an entity doesn't specify if it has a cloak, we shouldn't update it.
        bool hasCloak = ShipConfiguration.HasCloak;
        ShipConfiguration.UpdateFromTemplate(newData.ShipConfiguration);
        ShipConfiguration.HasCloak = hasCloak;
        ShipSprite.UpdateFromTemplate(newData.ShipSprite, _resources);
        Status.Position = Transform.Position.ToVector2();
        // Resets the hull to the new configuration's maximum, so a template update gives back full
        // hull strength.
        Status.HullStrength = ShipConfiguration.MaxHull;
        Status.Faction = newData.Faction;

        if (newData.Shields is not null)
        {
            if (Shields is null)
            {
                // Created as in the constructor.
                Shields = new ShieldComponent(this, new ShieldComponentData(newData.Shields), _resources);
            }
            else
            {
                Shields.UpdateFromTemplate(newData.Shields, _resources);
            }
        }
        else
        {
            // Dropping the component when the template has none also makes GatherSpriteComponents
            // and OnApplyTransform skip it.
            Shields = null;
        }

        if (newData.LightsSprite is not null)
        {
            if (LightsSprite is null)
            {
                LightsSprite = SpriteComponent.Create(this,
                                                      new SpriteComponentData(newData.LightsSprite),
                                                      _resources);
            }
            else
            {
                LightsSprite.UpdateFromTemplate(newData.LightsSprite, _resources);
            }
        }
        else
        {
            LightsSprite = null;
        }

        if (newData.DisplaceSprite is not null)
        {
            if (DisplaceSprite is null)
            {
                DisplaceSprite = DisplacementSpriteComponent.Create(this,
                                                                   new DisplacementSpriteComponentData(newData.DisplaceSprite),
                                                                   _resources);
            }
            else
            {
                DisplaceSprite.UpdateFromTemplate(newData.DisplaceSprite, _resources);
            }
        }
        else
        {
            DisplaceSprite = null;
        }

        if (newData.EngineSprite is not null)
        {
            if (EngineSprite is null)
            {
                EngineSprite = SpriteComponent.Create(this,
                                                      new SpriteComponentData(newData.EngineSprite),
                                                      _resources);
            }
            else
            {
                EngineSprite.UpdateFromTemplate(newData.EngineSprite, _resources);
            }

            // Re-captured on every update because the template may change the engine's anchor;
            // OnApplyTransform relies on this value.
            _engineAnchor = EngineSprite.Sprite.Anchor;
        }
        else
        {
            EngineSprite = null;
        }

        // An empty template gives an empty array; otherwise the entries are copied into a new
        // array, so later changes to newData's array do not reach this ship's data.
        if (newData.Animations.Length == 0)
        {
            _data.Animations = [];
        }
        else
        {
            // Copy the animation data to our version.
            _data.Animations = new SpriteAnimationData[newData.Animations.Length];
            Array.Copy(newData.Animations, _data.Animations, newData.Animations.Length);
        }

        // Runs last, so that animations for components removed above are skipped and those for
        // newly created ones are bound.
        UpdateSpriteAnimations(newData.Animations);
    }

    /// <summary>
    /// The clone is built from a copy of _data, including the animations copied in
    /// OnUpdateFromTemplate, and the constructor creates new components for it.
    /// </summary>
    protected override Entity OnClone(string name) => new Ship(name, new ShipData(_data), _resources);

    /// <summary>
    /// Adds the hull first, then any present shields, lights, engine and displacement sprites in
    /// that fixed order. Unlike the bounds pass, this includes inactive components and the shields.
    /// </summary>
    void ISpriteContainer.GatherSpriteComponents(List<SpriteComponent> components)
    {
        components.Add(ShipSprite);

        if (Shields is not null)
        {
            components.Add(Shields);
        }

        if (LightsSprite is not null)
        {
            components.Add(LightsSprite);
        }

        if (EngineSprite is not null)
        {
            components.Add(EngineSprite);
        }

        if (DisplaceSprite is not null)
        {
            components.Add(DisplaceSprite);
        }
    }
    #endregion

    #region Constructor/Finalizer
    /// <summary>
    /// Aabb is created before the sprites, and the optional sprites before UpdateSpriteAnimations,
    /// which checks them for null. Status comes last because it reads ShipConfiguration.MaxHull and
    /// the transform's position.
    /// </summary>
    internal Ship(string name, ShipData data, IMapResources resources)
        : base(name, data)
    {
        _data = data;
        _resources = resources;
        
        Aabb = new AabbComponent(this);

        // Load our ship's textures.
        ShipSprite = LitSpriteComponent.Create(this, data.ShipSprite, resources);
        // Create has already loaded the sprite's shader from resources; this loads it again.
        ShipSprite.LoadShaderFromResources(resources);
        ShipConfiguration = new ShipConfigurationComponent(this, data.ShipConfiguration);

        if (data.Shields is not null)
        {
            Shields = new ShieldComponent(this, data.Shields, resources);
        }

        if (data.LightsSprite is not null)
        {
            LightsSprite = SpriteComponent.Create(this, data.LightsSprite, resources);
            LightsSprite.LoadShaderFromResources(resources);
        }

        if (data.DisplaceSprite is not null)
        {
            DisplaceSprite = DisplacementSpriteComponent.Create(this, data.DisplaceSprite, resources);
            DisplaceSprite.LoadShaderFromResources(resources);
        }
        

        if (data.EngineSprite is not null)
        {
            EngineSprite = SpriteComponent.Create(this, data.EngineSprite, resources);
            EngineSprite.LoadShaderFromResources(resources);
            // Stored before any transform pass changes the sprite's anchor.
            _engineAnchor = EngineSprite.Sprite.Anchor;
        }

        UpdateSpriteAnimations(data.Animations);

        Status = new ShipStatusComponent(this)
        {
            Position = Transform.Position.ToVector2(),
            HullStrength = ShipConfiguration.MaxHull,
            Faction = data.Faction
        };
    }
    
    #endregion
}
