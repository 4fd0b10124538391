// Part of the stand-in for the graphics library: the animation enumerations.
namespace Gorgon.Animation;

public enum AnimationState
{
    Playing,
    Paused,
    Stopped
}

public enum AnimationTrackKeyType
{
    Single,
    Vector2,
    Vector3,
    Vector4,
    Rectangle,
    Color,
    Texture2D
}

[Flags]
public enum TrackInterpolationMode
{
    None = 0,
    Linear = 1,
    Spline = 2
}
