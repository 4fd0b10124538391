using Gorgon.Graphics;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components.Code;

/// <summary>
/// A code component that plays a small impact on a hit, fades it out, then removes it.
/// </summary>
public class SmallImpactComponent
    : CodeBehindComponent
{
    #region Variables.
    // The sprite entity that shows the impact.
    private readonly SpriteEntity _sprite;
    // The animation controller for the impact sprite.
    private SpriteAnimationComponent _animController;
    #endregion

    #region Constants.
    // How long an impact lasts, in seconds. DamageComponent waits for 0.75 seconds of it.
    private const float Duration = 1.0f;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return whether the impact has finished and been removed.
    /// </summary>
    public bool IsDead
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the time, in seconds, since the impact started.
    /// </summary>
    public float AnimationTime
    {
        get;
        private set;
    }
    #endregion

    #region Methods.
    /// <inheritdoc/>
    protected override void OnVariableUpdate(float frameDelta)
    {
        if (IsDead)
        {
            return;
        }

        AnimationTime += frameDelta;

        if (_animController is not null)
        {
            Engine.AnimationPlayer.Update(_animController, frameDelta);
        }

        float alpha = 1.0f - (AnimationTime / Duration);

        if (alpha > 0)
        {
            _sprite.Sprite.Tint = new GorgonColor(_sprite.Sprite.Tint, alpha);
            return;
        }

        IsDead = true;
        _sprite.IsVisible = false;
        DeleteInstance(_sprite);
    }

    /// <inheritdoc/>
    protected override void OnInitialize()
    {
        // Entities are pooled, so every start begins afresh.
        IsDead = false;
        AnimationTime = 0;
        _animController = _sprite.Animations.FirstOrDefault(item => item.SpriteComponent == _sprite.Sprite);

        if (_animController?.Current is not null)
        {
            Engine.AnimationPlayer.Play(_animController, _animController.Current);
        }
    }

    /// <inheritdoc/>
    protected override void OnShutdown()
    {
        if (_animController is not null)
        {
            Engine.AnimationPlayer.Stop(_animController);
        }
    }
    #endregion

    #region Constructor.
    /// <summary>Initializes a new instance of the <see cref="SmallImpactComponent"/> class.</summary>
    /// <param name="entity">The sprite entity that shows the impact.</param>
    /// <param name="data">The data used to construct the component.</param>
    public SmallImpactComponent(SpriteEntity entity, CodeBehindData data)
        : base(entity, data) => _sprite = entity;
    #endregion
}
