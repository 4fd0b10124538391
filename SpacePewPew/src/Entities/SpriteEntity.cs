using System;
using System.Collections.Generic;
using Gorgon.Graphics;
using Gorgon.Renderers;
using SpacePewPew.Components;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Entities;

/// <summary>
/// An entity with a single sprite, built from a SpriteEntityData template. Subclasses can attach
/// animations to extra sprites through OnUpdateSpriteAnimations.
/// </summary>
public class SpriteEntity
    : TemplatedEntity<SpriteEntityData>, IAabbEntity, ISpriteContainer, IAnimationContainer
{
    #region Variables

    private readonly IMapResources _resources;

    private readonly SpriteEntityData _data;

    private readonly List<SpriteAnimationComponent> _animations = [];

    // The sprite's own angle (as loaded, or as an Angle animation set it), and the angle last shown.
    private float _spriteAngle;
    private float _shownAngle;
    #endregion

    #region Properties

    /// <summary>
    /// The sprite attached to this object.
    /// </summary>
    public SpriteComponent Sprite
    {
        get;
    }

    /// <summary>
    /// The axis aligned bounding box for the entity.
    /// </summary>
    public AabbComponent Aabb
    {
        get;
    }

    /// <summary>
    /// Property to return the animations attached to this object.
    /// </summary>
    public IReadOnlyList<SpriteAnimationComponent> Animations
    {
        get => _animations;
        set
        {
            _animations.Clear();
            _animations.AddRange(value);
        }
    }

    #endregion

    #region Methods
    
    /// <summary>
    /// An animation aimed at "Sprite" binds to this entity's sprite. Every other name goes to
    /// OnUpdateSpriteAnimations, which does nothing here, so such entries are dropped unless a
    /// subclass handles them.
    /// </summary>
    private void UpdateSpriteAnimations(IReadOnlyList<SpriteAnimationData> animations)
    {
        _animations.Clear();

        for (int i = 0; i < animations.Count; ++i)
        {
            SpriteAnimationData anim = animations[i];            
            switch (anim.SpriteComponent)
            {
                case "Sprite":
                    _animations.Add(new SpriteAnimationComponent(Sprite, anim, _resources));
                    break;
                default:
                    OnUpdateSpriteAnimations(_animations, anim);
                    break;
            }
        }
    }

    protected virtual void OnUpdateSpriteAnimations(List<SpriteAnimationComponent> animationComponents, SpriteAnimationData data)
    {
        
    }

    /// <summary>
    /// Function to update the bounding boxes for this entity.
    /// </summary>
    /// <param name="renderer">The renderer used to measure sprite sizes.</param>
    protected virtual void UpdateBoundingBoxes(Gorgon2D renderer)
    {
        // Only the one sprite is measured, so the entity's bounds are exactly that sprite's
        // bounds.
        RectangleF spriteBounds = renderer.MeasureSprite(Sprite.Sprite);
        Aabb.ComponentBounds[Sprite] = spriteBounds;
        Aabb.Bounds = spriteBounds;
    }

    /// <inheritdoc/>
    protected override void OnApplyTransform(Gorgon2D renderer, Camera camera)
    {
        // The sprite's own angle is captured before ApplyTransform so it can be added to the
        // transform's angle below, instead of being replaced by it. An angle still as last shown
        // already holds the transform's angle, so the own angle kept from before is used.
        if (Sprite.Sprite.Angle != _shownAngle)
        {
            _spriteAngle = Sprite.Sprite.Angle;
        }
        Sprite.Sprite.ApplyTransform(Transform, camera, Sprite.Size);
        
        // Premultiplies the tint by its alpha. For example, a tint of (1, 0.5, 0) with alpha 0.5
        // becomes (0.5, 0.25, 0) with alpha 0.5.
        Sprite.Sprite.Color = new GorgonColor((Sprite.Tint * Sprite.Tint.Alpha), Sprite.Tint.Alpha);
        Sprite.Sprite.Angle = _shownAngle = _spriteAngle + Transform.Angle;
        Sprite.Sprite.Scale = Sprite.Scale * Transform.Scale;

        UpdateBoundingBoxes(renderer);
    }

    protected override void OnUpdateFromTemplate(SpriteEntityData newData)
    {
        Sprite.UpdateFromTemplate(newData.Sprite, _resources);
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
        // Builds the components from the copied array held in _data rather than from the incoming
        // template.
        UpdateSpriteAnimations(_data.Animations);
    }

    protected override Entity OnClone(string name) => new SpriteEntity(name, new SpriteEntityData(_data), _resources);

    void ISpriteContainer.GatherSpriteComponents(List<SpriteComponent> components) => components.Add(Sprite);

    #endregion

    #region Constructor/Finalizer
    /// <summary>
    /// Initializes a new instance of the <see cref="SpriteEntity"/> class.
    /// </summary>
    /// <param name="name">The name of the entity.</param>
    /// <param name="data">The template data for the entity.</param>
    /// <param name="resources">The resource manager.</param>
    internal SpriteEntity(string name, SpriteEntityData data, IMapResources resources)
        : base(name, data)
    {
        // The sprite is created before UpdateSpriteAnimations runs, because animation components
        // bind to it.
        Sprite = SpriteComponent.Create(this, data.Sprite, resources);
        Sprite.LoadShaderFromResources(resources);
        Aabb = new AabbComponent(this);

        _resources = resources;
        _data = data;

        UpdateSpriteAnimations(data.Animations);
    }
    #endregion
}
