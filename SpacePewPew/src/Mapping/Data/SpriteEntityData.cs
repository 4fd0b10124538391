using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for an entity made of a single sprite.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class SpriteEntityData
    : EntityData
{
    /// <summary>
    /// Property to return the sprite of the entity.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public SpriteComponentData Sprite
    {
        get;
        set;
    } = new();

    /// <summary>
    /// Property to return the animations attached to the sprite.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public SpriteAnimationData[] Animations
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="SpriteEntityData"/> class.
    /// </summary>
    /// <param name="other">The data to clone.</param>
    public SpriteEntityData(SpriteEntityData other)
        : base(other)
    {
        Sprite = new SpriteComponentData(other.Sprite);
        Animations = other.Animations.Select(item => new SpriteAnimationData(item)).ToArray();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpriteEntityData"/> class.
    /// </summary>
    [JsonConstructor]
    public SpriteEntityData()
    {
    }
}
