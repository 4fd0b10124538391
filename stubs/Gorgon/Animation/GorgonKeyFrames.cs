// Part of the stand-in for the graphics library: the key frames of animation tracks.
using Gorgon.Graphics.Core;
using SharpDX;

namespace Gorgon.Animation;

public interface IGorgonKeyFrame
{
    float Time { get; }
}

/// <summary>A key holding a value of type <typeparamref name="T"/> (float, vectors, rectangle, colour).</summary>
public sealed class GorgonKey<T>(float time, T value) : IGorgonKeyFrame
{
    public float Time { get; } = time;

    public T Value { get; } = value;
}

public sealed class GorgonKeyTexture2D(float time, GorgonTexture2DView value, RectangleF textureCoordinates, int textureArrayIndex) : IGorgonKeyFrame
{
    public float Time { get; } = time;

    public GorgonTexture2DView Value { get; } = value;

    public RectangleF TextureCoordinates { get; } = textureCoordinates;

    public int TextureArrayIndex { get; } = textureArrayIndex;
}

public sealed class GorgonAnimationTrack<TKey>(IReadOnlyList<TKey> keyFrames, TrackInterpolationMode interpolationMode)
    where TKey : IGorgonKeyFrame
{
    /// <summary>The keys, sorted by time.</summary>
    public IReadOnlyList<TKey> KeyFrames { get; } = keyFrames;

    public TrackInterpolationMode InterpolationMode { get; } = interpolationMode;
}
