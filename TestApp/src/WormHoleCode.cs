/*
 * Plays a wormhole sprite's opening animation once and then its looping active animation.
 * Initialization finds the animation component bound to the entity's sprite, looks up both
 * animations by path, marks the opening one as not looped and starts it. Each variable update
 * starts the active animation once the opening has stopped, then advances the player by the frame
 * delta.
 */
using System.Linq;
using System.Numerics;
using Gorgon.Animation;
using Gorgon.Math;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace TestApp;

public class WormHoleCode
    : CodeBehindComponent
{
    #region Variables.
    private SpriteEntity _sprite;

    private float _angle;
    private float _alpha = 0.1f;
    private bool _alphaBounce = true;
    private float _timeStart;
    private float _scale = 0.01f;
    private int _scaleState;
    private SpriteAnimationComponent _animController;
    private IGorgonAnimation _wormOpenAnimation;
    private IGorgonAnimation _wormActiveAnimation;
    #endregion

    #region Methods.
    protected override void OnVariableUpdate(float frameDelta)
    {
        // After the opening animation ends it is no longer playing but is still current; once the
        // active animation starts, Current changes, so this switch happens only once.
        if ((Engine.AnimationPlayer.GetState(_animController) != AnimationState.Playing)
            && (_animController.Current == _wormOpenAnimation))
        {
            Engine.AnimationPlayer.Play(_animController, _wormActiveAnimation);
        }

        Engine.AnimationPlayer.Update(_animController, frameDelta);
    }

    protected override void OnInitialize()
    {
        _timeStart = Gorgon.Timing.GorgonTiming.SecondsSinceStart;

        // First throws if no animation component uses this entity's sprite.
        _animController = _sprite.Animations.First(item => item.SpriteComponent == _sprite.Sprite);
        _wormOpenAnimation = _animController.Animations["/Animations/WormOpen.gorAnim"];
        _wormOpenAnimation.IsLooped = false;
        _wormActiveAnimation = _animController.Animations["/Animations/WormActive.gorAnim"];
        Engine.AnimationPlayer.Play(_animController, _wormOpenAnimation);
    }

    protected override void OnShutdown()
    {
    }
    #endregion

    public WormHoleCode(SpriteEntity entity, CodeBehindData data)
        : base(entity, data) => _sprite = entity;
}
