/*
 * Holds a transform in JSON form, with only the marked properties serialized, and a constructor
 * that copies another instance property by property.
 */
using System.Numerics;
using Newtonsoft.Json;

namespace SpacePewPew;

[JsonObject(MemberSerialization.OptIn)]
public class TransformData
{
    #region Properties

    [JsonProperty(Required = Required.Always)]
    public Vector3 Position { get; set; }

    [JsonProperty]
    public string Parent { get; set; } = string.Empty;

    /// <summary>
    /// With Required.Always, JSON missing this property fails to load, so the centered default
    /// applies only to instances built in code.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public Vector2 Anchor { get; set; } = new(0.5f, 0.5f);

    [JsonProperty(Required = Required.Always)]
    public float Angle { get; set; }

    [JsonProperty(Required = Required.Always)]
    public Vector2 Scale { get; set; } = new(1f, 1f);
    
    [JsonProperty(Required = Required.DisallowNull)]
    public int Parallax { get; set; } = 1;

    #endregion
    
    public TransformData(TransformData other)
    {
        Parent = other.Parent;
        Anchor = other.Anchor;
        Position = other.Position;
        Angle = other.Angle;
        Scale = other.Scale;
        Parallax = other.Parallax;
    }

    [JsonConstructor]
    public TransformData()
    {
        
    }
}
