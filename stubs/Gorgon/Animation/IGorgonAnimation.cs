// Part of the stand-in for the graphics library: an animation, a set of named tracks (read from .gorAnim files by the content loader).
using Gorgon.Graphics;
using SharpDX;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

namespace Gorgon.Animation;

public interface IGorgonAnimation
{
    float Length { get; }

    bool IsLooped { get; set; }

    float Speed { get; }

    IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<float>>> SingleTracks { get; }

    IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<Vector2>>> Vector2Tracks { get; }

    IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<Vector3>>> Vector3Tracks { get; }

    IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<Vector4>>> Vector4Tracks { get; }

    IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<RectangleF>>> RectangleTracks { get; }

    IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<GorgonColor>>> ColorTracks { get; }

    IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKeyTexture2D>> Texture2DTracks { get; }
}

internal sealed class GorgonAnimation : IGorgonAnimation
{
    public float Length { get; set; }

    public bool IsLooped { get; set; }

    public float Speed { get; set; }

    public IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<float>>> SingleTracks { get; set; }

    public IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<Vector2>>> Vector2Tracks { get; set; }

    public IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<Vector3>>> Vector3Tracks { get; set; }

    public IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<Vector4>>> Vector4Tracks { get; set; }

    public IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<RectangleF>>> RectangleTracks { get; set; }

    public IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKey<GorgonColor>>> ColorTracks { get; set; }

    public IReadOnlyDictionary<string, GorgonAnimationTrack<GorgonKeyTexture2D>> Texture2DTracks { get; set; }
}
