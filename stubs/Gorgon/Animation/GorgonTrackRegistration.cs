// Part of the stand-in for the graphics library: the registration of a track an animation controller handles.
using System.Threading;

namespace Gorgon.Animation;

public sealed class GorgonTrackRegistration
{
    private static int _nextId;

    public int ID { get; } = Interlocked.Increment(ref _nextId);

    public string Name { get; }

    public AnimationTrackKeyType KeyType { get; }

    /// <summary>The modes a track may use; a track's mode outside these plays as <see cref="TrackInterpolationMode.None"/>.</summary>
    public TrackInterpolationMode SupportedInterpolation { get; }

    // The description is display text for editors; nothing here shows it.
    public GorgonTrackRegistration(string trackName, string description, AnimationTrackKeyType keyType, TrackInterpolationMode supportedInterpolation)
    {
        Name = trackName;
        KeyType = keyType;
        SupportedInterpolation = supportedInterpolation;
    }
}
