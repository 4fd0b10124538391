// Part of the stand-in for the graphics library: the animation controller, which plays an animation's tracks on an object.
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using SharpDX;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

namespace Gorgon.Animation;

public abstract class GorgonAnimationController<T>
    where T : class
{
    // The tracks this controller handles, by name.
    private readonly Dictionary<string, GorgonTrackRegistration> _tracks = new(StringComparer.OrdinalIgnoreCase);
    private T? _target;

    public AnimationState State { get; private set; } = AnimationState.Stopped;

    public float Time { get; private set; }

    public IGorgonAnimation? CurrentAnimation { get; private set; }

    protected void RegisterTrack(GorgonTrackRegistration track) => _tracks[track.Name] = track;

    protected abstract void OnSingleValueUpdate(GorgonTrackRegistration track, T animObject, float value);

    protected abstract void OnVector2ValueUpdate(GorgonTrackRegistration track, T animObject, Vector2 value);

    protected abstract void OnVector3ValueUpdate(GorgonTrackRegistration track, T animObject, Vector3 value);

    protected abstract void OnVector4ValueUpdate(GorgonTrackRegistration track, T animObject, Vector4 value);

    protected abstract void OnRectangleUpdate(GorgonTrackRegistration track, T animObject, RectangleF value);

    protected abstract void OnColorUpdate(GorgonTrackRegistration track, T animObject, GorgonColor value);

    protected abstract void OnTexture2DUpdate(GorgonTrackRegistration track, T animObject, GorgonTexture2DView texture, RectangleF textureCoordinates, int textureArrayIndex);

    // The index of the last key at or before the time (0 before the first key).
    private static int KeyIndex<TKey>(IReadOnlyList<TKey> keys, float time)
        where TKey : IGorgonKeyFrame
    {
        int i = 0;
        while ((i + 1 < keys.Count) && (keys[i + 1].Time <= time))
        {
            ++i;
        }

        return i;
    }

    // Every key type is interpolated as a Vector4 of its components.
    private static Vector4 Sample<TV>(IReadOnlyList<GorgonKey<TV>> keys, TrackInterpolationMode mode, float time, Func<TV, Vector4> toVector)
    {
        int i = KeyIndex(keys, time);
        Vector4 p1 = toVector(keys[i].Value);

        if ((mode == TrackInterpolationMode.None) || (i == keys.Count - 1) || (time <= keys[i].Time))
        {
            return p1;
        }

        Vector4 p2 = toVector(keys[i + 1].Value);
        float t = (time - keys[i].Time) / (keys[i + 1].Time - keys[i].Time);

        if ((mode & TrackInterpolationMode.Spline) == 0)
        {
            return Vector4.Lerp(p1, p2, t);
        }

        // Catmull-Rom through p1 and p2.
        Vector4 p0 = toVector(keys[System.Math.Max(i - 1, 0)].Value);
        Vector4 p3 = toVector(keys[System.Math.Min(i + 2, keys.Count - 1)].Value);
        return 0.5f * ((2 * p1) + ((p2 - p0) * t) + (((2 * p0) - (5 * p1) + (4 * p2) - p3) * t * t) + (((3 * p1) - p0 - (3 * p2) + p3) * t * t * t));
    }

    private void Apply<TV>(IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<TV>>> tracks,
                           AnimationTrackKeyType keyType,
                           Func<TV, Vector4> toVector,
                           Action<GorgonTrackRegistration, Vector4> update)
    {
        foreach (KeyValuePair<string, GorgonAnimationTrack<GorgonKey<TV>>> track in tracks)
        {
            if ((track.Value.KeyFrames.Count == 0) || (!_tracks.TryGetValue(track.Key, out GorgonTrackRegistration reg)) || (reg.KeyType != keyType))
            {
                continue;
            }

            update(reg, Sample(track.Value.KeyFrames, track.Value.InterpolationMode & reg.SupportedInterpolation, Time, toVector));
        }
    }

    // Sends the values at the current time to the hooks.
    private void ApplyFrame()
    {
        IGorgonAnimation a = CurrentAnimation!;
        T target = _target!;

        Apply(a.SingleTracks, AnimationTrackKeyType.Single, v => new Vector4(v, 0, 0, 0), (r, v) => OnSingleValueUpdate(r, target, v.X));
        Apply(a.Vector2Tracks, AnimationTrackKeyType.Vector2, v => new Vector4(v, 0, 0), (r, v) => OnVector2ValueUpdate(r, target, new Vector2(v.X, v.Y)));
        Apply(a.Vector3Tracks, AnimationTrackKeyType.Vector3, v => new Vector4(v, 0), (r, v) => OnVector3ValueUpdate(r, target, new Vector3(v.X, v.Y, v.Z)));
        Apply(a.Vector4Tracks, AnimationTrackKeyType.Vector4, v => v, (r, v) => OnVector4ValueUpdate(r, target, v));
        Apply(a.RectangleTracks, AnimationTrackKeyType.Rectangle, v => new Vector4(v.X, v.Y, v.Width, v.Height), (r, v) => OnRectangleUpdate(r, target, new RectangleF(v.X, v.Y, v.Z, v.W)));
        Apply(a.ColorTracks, AnimationTrackKeyType.Color, v => new Vector4(v.Red, v.Green, v.Blue, v.Alpha), (r, v) => OnColorUpdate(r, target, new GorgonColor(v.X, v.Y, v.Z, v.W)));

        foreach (KeyValuePair<string, GorgonAnimationTrack<GorgonKeyTexture2D>> track in a.Texture2DTracks)
        {
            if ((track.Value.KeyFrames.Count == 0) || (!_tracks.TryGetValue(track.Key, out GorgonTrackRegistration reg)) || (reg.KeyType != AnimationTrackKeyType.Texture2D))
            {
                continue;
            }

            GorgonKeyTexture2D key = track.Value.KeyFrames[KeyIndex(track.Value.KeyFrames, Time)];
            OnTexture2DUpdate(reg, target, key.Value, key.TextureCoordinates, key.TextureArrayIndex);
        }
    }

    public void Play(T target, IGorgonAnimation animation)
    {
        _target = target;
        CurrentAnimation = animation;
        Time = 0;
        State = AnimationState.Playing;
        ApplyFrame();
    }

    /// <summary>Advances the animation by <paramref name="deltaTime"/> seconds times its speed.</summary>
    public void Update(float deltaTime)
    {
        if ((State != AnimationState.Playing) || (CurrentAnimation is not IGorgonAnimation a))
        {
            return;
        }

        Time += deltaTime * a.Speed;

        if ((a.IsLooped) && (a.Length > 0))
        {
            Time %= a.Length;
            if (Time < 0)
            {
                Time += a.Length;
            }
        }
        else if (Time >= a.Length)
        {
            Time = a.Length;
            State = AnimationState.Stopped;
        }

        ApplyFrame();
    }

    public void Stop()
    {
        State = AnimationState.Stopped;
        Time = 0;
    }

    public void Pause()
    {
        if (State == AnimationState.Playing)
        {
            State = AnimationState.Paused;
        }
    }

    public void Resume()
    {
        if (CurrentAnimation is not null)
        {
            State = AnimationState.Playing;
        }
    }

    public void Reset()
    {
        Time = 0;
        if (CurrentAnimation is not null)
        {
            ApplyFrame();
        }
    }
}
