using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using Gorgon.Diagnostics;
using Gorgon.Graphics.Core;
using Gorgon.Math;
using Gorgon.Timing;
using Gorgon.UI;
using SpacePewPew;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Effects;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using static System.MathF;

namespace TestApp;

/// <summary>
/// Moves map layers around based on the ship's movement.
/// </summary>
/// <remarks>
/// Instantiate this by creating a new instance of the code behind type, and associate it with the layer.
/// <para>
/// This requires that a parameter object passed to the user data property of the layer that contains the indices
/// into the layer to move. Those indices must refer to a texture in the layer, and must correspond with the number 
/// of speed settings.
/// </para>
/// <para>
/// The first item in the parameter object must be the number of sublayers that this type will control. This value must
/// match the number of speed settings, and the number of indices.
/// </para>
/// <para>
/// The remaining parameters are the indices, followed by the speeds, in that order.
/// </para>
/// <para>
/// The indices are one element per index, and speed is one element per index (eg. with 3 sublayers, index 1 is at element 1, 
/// and the speed for that index is at element 4).
/// </para>
/// </remarks>
public class LayerMover(MapLayer entity, CodeBehindData data)
    : CodeBehindComponent(entity, data)
{
    // The layer that holds the sublayers.
    private readonly MapLayer _layer = entity;
    // The ship that this behavior effects.
    private Ship? _ship;
    // The engine for the ship.
    private EngineComponent? _shipEngine;
    // The steering for the ship.
    private SteeringComponent? _shipSteering;
    // The post effect for chromatic aberration.
    private ChromaticAberrationEffect? _chroma;
    // The post effect to use for injecting directional chromatic aberration.
    private DirectionalChromaticAberrationEffect? _dirChroma;
    // The base chromatic aberration intensity.
    private float _chromaBase;
    // The seconds when the directional chromatic aberration effect was first activated.
    private float _dirChromaStart;
    // The current angle for the chroma.
    private float _angle;
    // Direction of the chromatic aberration.
    private bool _ping;
    // Represents the sublayers.
    private MapSubLayerComponent[] _starLayers = [];
    // Speeds for each sub layer.
    private float[] _speeds = [];

    /// <summary>
    /// Function to check the value of the offset to see if it is out of bounds.
    /// </summary>
    /// <param name="offset">The offset to check/correct.</param>
    /// <remarks>
    /// This ensures that the offset values always stay 0 - 1.
    /// </remarks>
    private static void CheckOffset(ref Vector2 offset)
    {
        // Offsets wrap to the opposite edge instead of clamping, so the texture keeps scrolling.
        // The overshoot is dropped, so 1.02 becomes 0, not 0.02.
        if (offset.X > 1.0f)
        {
            offset = new Vector2(0, offset.Y);
        }

        if (offset.Y > 1.0f)
        {
            offset = new Vector2(offset.X, 0);
        }

        if (offset.X < 0)
        {
            offset = new Vector2(1.0f, offset.Y);
        }

        if (offset.Y < 0)
        {
            offset = new Vector2(offset.X, 1.0f);
        }
    }

    /// <summary>
    /// Function to return the offset for the texture view of a sublayer.
    /// </summary>
    /// <param name="subLayer">The sublayer to retrieve the offset for.</param>
    /// <param name="frameDelta">The frame time.</param>
    /// <param name="heading">The ship heading.</param>
    /// <param name="parallax">The parallax value.</param>
    /// <returns>The offset to move the texture view.</returns>
    private static Vector2 GetOffset(MapSubLayerComponent subLayer, float frameDelta, Vector2 heading, float parallax) => heading * frameDelta / (subLayer.Texture?.Width > subLayer.Texture?.Height ? subLayer.Texture?.Height ?? 1 : subLayer.Texture?.Width ?? 1) / parallax;

    /// <inheritdoc/>
    protected override void OnVariableUpdate(float frameDelta)
    {
        // If the host ship changes, follow it around.
        if (_ship != Engine.CurrentCamera.Transform.Parent.Entity)
        {
            // The cast throws if the camera's parent is not a Ship. Engine and steering are
            // fetched again so they belong to the new ship.
            _ship = (Ship)Engine.CurrentCamera.Transform.Parent.Entity;
            _shipEngine = _ship.GetCode<EngineComponent>();
            _shipSteering = _ship.GetCode<SteeringComponent>();
        }

        // Do nothing while paused.
        if (!_ship.IsEnabled)
        {
            // Returning here leaves the layer offsets and the aberration values as they were on
            // the last enabled frame.
            return;
        }

        var currentOffset = Vector2.Zero;
        // Negated so the layers scroll against the ship's motion: heading (1, 0) at velocity 100
        // gives (-100, 0).
        var velocityRelative = new Vector2(_shipSteering!.Heading.X * -_shipEngine!.Velocity, _shipSteering.Heading.Y * -_shipEngine.Velocity);

        for (var i = 0; i < _starLayers.Length; ++i)
        {
            var speed = _speeds[i];
            MapSubLayerComponent subLayer = _starLayers[i];

            // The step is divided by the texture's smaller side and by the layer speed, so a
            // larger speed value moves the layer slower. With (-100, 0), a 0.016 s frame, a
            // 512x256 texture and speed 2: -100 * 0.016 / 256 / 2 = -0.003125, so the offset grows
            // by 0.003125.
            currentOffset = subLayer.Offset - GetOffset(_starLayers[i], frameDelta, velocityRelative, speed);
            CheckOffset(ref currentOffset);
            subLayer.Offset = currentOffset;
        }

        // Without the aberration effect only the star layers move.
        if (_chroma is null)
        {
            return;
        }

        if (_shipEngine.Warp == WarpState.AtWarp)
        {
            var interpolant = 0.0f;

            // Zero marks the ramp as not started. The first warp frame only records the start time
            // and leaves the interpolant at 0.
            if (_dirChromaStart.EqualsEpsilon(0.0f))
            {
                _dirChromaStart = GorgonTiming.SecondsSinceStart;
            }
            else if (!_ping)
            {
                // Rises from 0 to 1 over 5 seconds, so 2.5 s after the start gives 0.5.
                interpolant = (GorgonTiming.SecondsSinceStart - _dirChromaStart) / 5.0f;
            }
            else
            {
                // Falls from 1 back to 0 over the next 5 seconds.
                interpolant = 1.0f - ((GorgonTiming.SecondsSinceStart - _dirChromaStart) / 5.0f);
            }

            // 45 degrees per second is one full turn every 8 seconds.
            _angle += 45.0f * frameDelta;
            if (_angle > 360.0f)
            {
                _angle -= 360.0f;
            }

            // At either end the clock restarts, the interpolant is clamped and the direction
            // flips. The value runs 0 to 1 to 0 in a 10 second cycle.
            if (!_ping)
            {
                if (interpolant > 1.0f)
                {
                    _dirChromaStart = GorgonTiming.SecondsSinceStart;
                    interpolant = 1.0f;
                    _ping = true;
                }
            }
            else if (interpolant < 0)
            {
                _dirChromaStart = GorgonTiming.SecondsSinceStart;
                interpolant = 0.0f;
                _ping = false;
            }

            _dirChroma!.IsEnabled = true;
            // Log base 30000 of the speed, cubed, scaled by 1.1 and capped at 3.5. Speed is raised
            // to at least 1 so the log is never negative; speed 30000 gives 1.1.
            _chroma.Intensity = ((Log(Max(_shipEngine.CurrentSpeed, 1.0f), 30000.0f).Pow(3.0f)) * 1.1f).Min(3.5f);
            // Sine plus 1.5 stays between 0.5 and 2.5. With the ramp scaled to 0..5, the intensity
            // ranges from 0 to 12.5.
            _dirChroma.Intensity = (Sin(_angle.ToRadians()) + 1.5f) * (interpolant * 5.0f);
            _dirChroma.Direction = -velocityRelative;
        }
        else
        {
            _dirChroma!.IsEnabled = false;
            _dirChroma.Direction = Vector2.Zero;
            // Both effects go back to the intensity read at initialization, and the next warp
            // starts its ramp from 0 again.
            _dirChroma.Intensity = _chroma.Intensity = _chromaBase;
            _dirChromaStart = 0;
            _ping = false;
        }
    }

    /// <inheritdoc/>
    protected override void OnInitialize()
    {
        _ship = (Ship)Engine.CurrentCamera.Transform.Parent.Entity;
        _shipEngine = _ship.GetCode<EngineComponent>();
        _shipSteering = _ship.GetCode<SteeringComponent>();

        // Without user data the arrays stay empty and the effect lookup below is skipped. The
        // update then does nothing beyond tracking the ship.
        if (_layer.Data.Count == 0)
        {
            GorgonApplication.Log.Print("WARNING: No user data for the layer. Layers will not move.", LoggingLevel.Intermediate);
            return;
        }

        // Data layout is [n, n sublayer indices, n speeds]. With n = 3, indices are at 1 to 3 and
        // speeds at 4 to 6, so at least 2n + 1 entries are needed.
        int subLayerCount = Convert.ToInt32(_layer.Data[0].Value);
        _starLayers = new MapSubLayerComponent[subLayerCount];
        _speeds = new float[subLayerCount];

        for (var i = 0; i < subLayerCount; ++i)
        {
            int subLayerIndex = Convert.ToInt32(_layer.Data[i + 1].Value);
            _starLayers[i] = _layer.SubLayers[subLayerIndex];
            _speeds[i] = Convert.ToSingle(_layer.Data[i + 1 + subLayerCount].Value);
        }

        _chroma = Resources.ShaderCache.FindEffect<ChromaticAberrationEffect>(Quality.High, typeof(ChromaticAberrationEffect).FullName!);
        // Read before any warp changes it, so the non-warp path can restore it. The 0.075 fallback
        // is only used when the effect is not found.
        _chromaBase = _chroma?.Intensity ?? 0.075f;
        _dirChroma = Resources.ShaderCache.FindEffect<DirectionalChromaticAberrationEffect>(Quality.High, typeof(DirectionalChromaticAberrationEffect).FullName!);
    }

    /// <inheritdoc/>
    protected override void OnShutdown()
    {
    }
}
