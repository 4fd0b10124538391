/*
 * Checks that the wormhole sprite's animation component, driven by the engine's animation player,
 * plays an opening animation once and then loops an active one. It also checks that pause, resume
 * and stop change the player's state and clock. Wormhole gathers the three objects every test
 * works on: the map's wormhole sprite, the animation component bound to that sprite, and the
 * player reached through IEngine. The last test builds a SpriteAnimationComponent straight from
 * SpriteAnimationData to check how names are matched.
 */
using System.Numerics;
using Gorgon.Animation;
using Gorgon.Graphics;
using SpacePewPew.Components;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Renderers;

namespace SpacePewPew.Tests;

// Sprite animation (J13): WormHoleCode on the wormhole sprite, SpriteAnimationComponent and the engine's animation player.
public class AnimationTests
{
    /// <summary>
    /// Animation names used both as keys of the component's Animations dictionary and as entries in
    /// SpriteAnimationData.Animations.
    /// </summary>
    private const string Open = "/Animations/WormOpen.gorAnim";
    private const string Active = "/Animations/WormActive.gorAnim";

    private static (SpriteEntity Worm, SpriteAnimationComponent Anim, ISpriteAnimationPlayer Player) Wormhole(EngineHost host)
    {
        SpriteEntity worm = host.Map.Sprites.First(item => item.Name == "/WormHole.ppMapSprite");
        // Picks the animation component whose SpriteComponent is the entity's own sprite; First
        // throws if the map has none.
        return (worm, worm.Animations.First(item => item.SpriteComponent == worm.Sprite), ((IEngine)host.PewPew).AnimationPlayer);
    }

    [Fact]
    public void WormHolePlaysWormOpenOnceThenLoopsWormActive()
    {
        // Starts without attaching so the tint can be set before SetMode and SetMap run; the first
        // frame then starts from a known colour.
        using var host = EngineHost.Start(attach: false);
        (SpriteEntity worm, SpriteAnimationComponent anim, ISpriteAnimationPlayer player) = Wormhole(host);
        worm.Sprite.Tint = new GorgonColor(1, 0.5f, 0, 1);
        host.Attach();

        // A condition that is always true stops RunUntil after exactly one frame and makes it
        // return true.
        Assert.True(host.RunUntil(() => true, 1));
        Assert.Same(anim.Animations[Open], anim.Current);
        Assert.Equal(AnimationState.Playing, player.GetState(anim));
        // Opacity and scale grow from 0 and 0.1; the opacity track keeps the tint's colour.
        Assert.InRange(worm.Sprite.Tint.Alpha, 0, 0.2f);
        Assert.InRange(worm.Sprite.Scale.X, 0.1f, 0.3f);
        // Rebuilding the expected colour with the sprite's own alpha shows that only alpha moved
        // and red, green and blue stayed at 1, 0.5 and 0.
        Assert.Equal(new GorgonColor(1, 0.5f, 0, worm.Sprite.Tint.Alpha), worm.Sprite.Tint);

        // Allows up to 150 frames for the opening animation to finish; the handover shows as
        // Current no longer being the opening animation.
        Assert.True(host.RunUntil(() => anim.Current != anim.Animations[Open], 150), "WormOpen never handed over.");
        IGorgonAnimation active = anim.Animations[Active];
        Assert.Same(active, anim.Current);
        // Compares to three decimal places, as the last keyframe may not land exactly on 1.
        Assert.Equal(1, worm.Sprite.Tint.Alpha, 3);
        Assert.Equal(Vector2.One, worm.Sprite.Scale);

        // The angle track turns the sprite: its bounds widen from the unturned square.
        float width = worm.Aabb.Bounds.Width;
        // A turned square has wider axis-aligned bounds; a square of side s at 45° spans about
        // 1.41 s.
        Assert.True(host.RunUntil(() => worm.Aabb.Bounds.Width > width + 1, 10), "WormActive does not turn the sprite.");

        // Past its length the active animation keeps playing from the start.
        player.Update(anim, active.Length + 0.5f);
        // The Update call just above pushes the player half a second past the active animation's
        // end; if it loops, its time wraps back into 0..1 and it keeps playing rather than
        // stopping.
        Assert.True(host.RunUntil(() => true, 1));
        Assert.Equal(AnimationState.Playing, player.GetState(anim));
        Assert.Same(active, anim.Current);
        Assert.InRange(player.GetTime(anim), 0, 1);
    }

    [Fact]
    public void PauseFreezesStopClearsAndWormHoleDoesNotRestartAStoppedAnimation()
    {
        using var host = EngineHost.Start();
        (SpriteEntity worm, SpriteAnimationComponent anim, ISpriteAnimationPlayer player) = Wormhole(host);
        IGorgonAnimation active = anim.Animations[Active];
        // Plays the active animation directly, skipping the opening one.
        player.Play(anim, active);
        Assert.True(host.RunUntil(() => true, 2));

        player.Pause(anim);
        float time = player.GetTime(anim);
        Assert.True(host.RunUntil(() => true, 3));
        // The clock must not move at all over three paused frames, so the floats are compared
        // exactly.
        Assert.Equal(time, player.GetTime(anim));
        Assert.Equal(AnimationState.Paused, player.GetState(anim));
        Assert.Same(active, anim.Current);

        player.Resume(anim);
        Assert.True(host.RunUntil(() => true, 2));
        Assert.True(player.GetTime(anim) > time);

        player.Stop(anim);
        // Stop clears Current at once; the three frames that follow check that the wormhole code
        // does not start an animation again.
        Assert.Null(anim.Current);
        Assert.True(host.RunUntil(() => true, 3));
        Assert.Null(anim.Current);
        // Accepts any state other than Playing.
        Assert.NotEqual(AnimationState.Playing, player.GetState(anim));
    }

    [Fact]
    public void AnimationsAreFoundIgnoringCaseAndUnknownOnesAreSkipped()
    {
        using var host = EngineHost.Start();
        (SpriteEntity worm, _, _) = Wormhole(host);
        // The names differ in case from the constants, and the middle one names no animation, so
        // the constructor's lookup is tested on both counts.
        var data = new SpriteAnimationData
        {
            SpriteComponent = "Sprite",
            Animations = [Open.ToUpperInvariant(), "/Animations/Nowhere.gorAnim", Active],
            CurrentAnimation = Active.ToLowerInvariant()
        };

        var anim = new SpriteAnimationComponent(worm.Sprite, data, host.Resources);

        // Only two animations load: the unknown name is dropped. ContainsKey with the original
        // casing succeeds even though the data listed that name in upper case.
        Assert.Equal(2, anim.Animations.Count);
        Assert.True(anim.Animations.ContainsKey(Open));
        // The lower-cased CurrentAnimation still resolves to the active animation.
        Assert.Same(anim.Animations[Active], anim.Current);

        // Replacing the dictionary with one that lacks the current animation clears Current and
        // writes the new key list back into the data object.
        anim.Animations = new Dictionary<string, IGorgonAnimation> { [Open] = anim.Animations[Open] };
        Assert.Null(anim.Current);
        Assert.Equal([Open], data.Animations);
    }
}
