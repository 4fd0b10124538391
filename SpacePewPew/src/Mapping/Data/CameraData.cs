using Newtonsoft.Json;
using SharpDX;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a camera.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CameraData
    : EntityData
{
    /// <summary>
    /// Property to return the name of the camera.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string Name
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the view size of the camera.
    /// </summary>
    /// <remarks>
    /// <para>
    /// If not set, this will be the size of the current render targetview.
    /// </para>
    /// </remarks>
    [JsonProperty]
    public Size2? ViewSize
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the list of render queues that the camera will draw.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
	public string[] Queues
	{
		get;
		set;
	} = Array.Empty<string>();

    /// <summary>
    /// Property to return the list of post process effects.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
	public string[] PostProcessEffects
	{
		get;
		set;
	} = Array.Empty<string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="CameraData"/> class.
    /// </summary>
    /// <param name="other">The object being cloned.</param>
    /// <param name="newName">The new camera name.</param>
    public CameraData(CameraData other, string newName)
        : base(other)
    {
        // The clone takes the new name instead of the source name, while the base constructor
        // deep-copies the transform, collider and code.
        Name = newName;
        ViewSize = other.ViewSize;

        // Empty source arrays share Array.Empty, and non-empty ones get their own array, so later
        // edits to the clone's queues never reach the source camera.
        Queues = other.Queues.Length == 0 ? Array.Empty<string>() : new string[other.Queues.Length];
        PostProcessEffects = other.PostProcessEffects.Length == 0 ? Array.Empty<string>() : new string[other.PostProcessEffects.Length];

        // The string elements are copied one by one into the new array; strings are immutable, so
        // sharing them is harmless.
        for (int i = 0; i < Queues.Length; ++i)
        {
            Queues[i] = other.Queues[i];
        }

        for (int i = 0; i < PostProcessEffects.Length; ++i)
        {
            PostProcessEffects[i] = other.PostProcessEffects[i];
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CameraData"/> class.
    /// </summary>
    [JsonConstructor]
    public CameraData()
    {
    }
}
