using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data that binds named animations to one sprite of an entity.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class SpriteAnimationData
{
    /// <summary>
    /// Property to return the name of the sprite that is animated (e.g. "Sprite", "ShipSprite", "EngineSprite").
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string SpriteComponent
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the paths of the animations.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string[] Animations
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the path of the animation that is current when loaded.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string CurrentAnimation
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="SpriteAnimationData"/> class.
    /// </summary>
    /// <param name="other">The animation data to clone.</param>
    public SpriteAnimationData(SpriteAnimationData other)
    {
        SpriteComponent = other.SpriteComponent;
        Animations = [.. other.Animations];
        CurrentAnimation = other.CurrentAnimation;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpriteAnimationData"/> class.
    /// </summary>
    [JsonConstructor]
    public SpriteAnimationData()
    {
    }
}
