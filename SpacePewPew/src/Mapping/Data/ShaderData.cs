using Gorgon.Graphics;
using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for an effect and its property values.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ShaderData
{
    /// <summary>
    /// Property to return the name of the effect; also the type to create when <see cref="Use"/> is empty.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string Name
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the type name of the effect to create, if set.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string Use
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the type name of the shared library effect that the effect wraps, if any.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string EffectType
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the quality the effect is used for; sprites look their shaders up as not applicable.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Quality Quality
    {
        get;
        set;
    } = Quality.NotApplicable;

    /// <summary>
    /// Property to return whether the effect is enabled or not.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public bool IsEnabled
    {
        get;
        set;
    } = true;

    /// <summary>
    /// Property to return the color values of the effect properties, by property name.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Dictionary<string, GorgonColor> ColorProperties
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the integer values of the effect properties, by property name.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Dictionary<string, int> Int32Properties
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the floating point values of the effect properties, by property name.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Dictionary<string, float> SingleProperties
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the names of the textures, as found in the texture cache.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Dictionary<string, string> TextureProperties
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the 2D vector values of the effect properties, by property name.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Dictionary<string, Vector2> Vec2Properties
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the 3D vector values of the effect properties, by property name.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Dictionary<string, Vector3> Vec3Properties
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the 4D vector values of the effect properties, by property name.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Dictionary<string, Vector4> Vec4Properties
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Property to return the array values of the effect properties, by property name.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public Dictionary<string, object[]> ArrayProperties
    {
        get;
        set;
    } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="ShaderData"/> class.
    /// </summary>
    [JsonConstructor]
    public ShaderData()
    {
    }
}
