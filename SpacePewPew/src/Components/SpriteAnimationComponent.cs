using System;
using System.Collections.Generic;
using System.Linq;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;
using Gorgon.Animation;
using Gorgon.Diagnostics;
using Gorgon.Renderers;
using Gorgon.UI;

namespace SpacePewPew.Components;

/// <summary>
/// A <see cref="Component"/> for managing sprite animations.
/// </summary>
public class SpriteAnimationComponent
    : Component
{
    #region Variables.
    // The raw data backing this component.
    private readonly SpriteAnimationData _data;
    // The list of animations.
    private readonly Dictionary<string, IGorgonAnimation> _animations =
        new(StringComparer.OrdinalIgnoreCase);
    // The current animation data.
    private IGorgonAnimation _current;

    // The controller to manage the sprite animations.
    internal SpriteComponentAnimController Controller;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the component this animation is assigned to.
    /// </summary>
    public SpriteComponent SpriteComponent
    {
        get;
        protected set;
    }

    /// <summary>
    /// Property to set or return the current animation.
    /// </summary>
    public IGorgonAnimation Current
    {
        get => _current;
        internal set
        {
            if (_current == value)
            {
                return;
            }

            // The controller stops before any change, so a new animation never keeps playing the
            // old one's state.
            Controller.Stop();

            if (value is null)
            {
                _current = null;
                return;
            }

            _current = value;
        }
    }

    /// <summary>
    /// Property to set or return the animations available to this component.
    /// </summary>
    public IReadOnlyDictionary<string, IGorgonAnimation> Animations
    {
        get => _animations;
        set
        {
            // Clearing Current first stops playback before the animations are swapped.
            Current = null;

            _animations.Clear();
            // The name list is emptied first, then rebuilt from the merged keys, so names
            // differing only in case keep one entry.
            _data.Animations = Array.Empty<string>();

            foreach (KeyValuePair<string, IGorgonAnimation> anim in value)
            {
                _animations[anim.Key] = anim.Value;
            }

            _data.Animations = _animations.Keys.ToArray();
        }
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to load the animations from a <see cref="SpriteAnimationData"/> type.
    /// </summary>
    /// <param name="data">The raw data to read.</param>
    /// <param name="resources">The resources for the map.</param>
    private void LoadAnimations(SpriteAnimationData data, IMapResources resources)
    {
        for (int i = 0; i < data.Animations.Length; ++i)
        {
            IGorgonAnimation newAnim = resources.AnimationCache.FindAnimation(data.Animations[i]);

            if (newAnim is null)
            {
                GorgonApplication.Log.Print($@"WARNING: The animation '{data.Animations[i]}' is not registered.",
                                            LoggingLevel.Intermediate);
                // An unregistered name is skipped and stays out of the dictionary, though it
                // remains in the data's name list.
                continue;
            }

            _animations[data.Animations[i]] = newAnim;
            // The current animation name matches case-insensitively; if it is missing or
            // unregistered, Current is left unchanged.
            if (string.Equals(data.Animations[i], data.CurrentAnimation, StringComparison.OrdinalIgnoreCase))
            {
                Current = newAnim;
            }
        }
    }

    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    /// <param name="sprite">The owning sprite.</param>
    /// <param name="resources">The resources for the map.</param>
    internal void UpdateFromTemplate(SpriteAnimationData data, SpriteComponent sprite, IMapResources resources)
    {
        _data.CurrentAnimation = data.CurrentAnimation;
        _data.SpriteComponent = data.SpriteComponent;
        SpriteComponent = sprite;

        _data.Animations = new string[data.Animations.Length];
        Array.Copy(data.Animations, _data.Animations, _data.Animations.Length);
        // The old animations are dropped first, so the dictionary matches the new name list.
        Current = null;
        _animations.Clear();
        LoadAnimations(data, resources);
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="SpriteAnimationComponent" /> class.
    /// </summary>
    /// <param name="sprite">The <see cref="SpriteComponent" /> that will be animated.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    public SpriteAnimationComponent(SpriteComponent sprite, SpriteAnimationData data, IMapResources resources)
            : base(sprite.Entity)
    {
        _data = data;
        SpriteComponent = sprite;
        // The controller must exist before LoadAnimations, since setting Current calls
        // Controller.Stop.
        Controller = new SpriteComponentAnimController();

        LoadAnimations(data, resources);
    }
    #endregion
}
