using System.Numerics;
using Gorgon.Graphics;
using Gorgon.Renderers.Lights;
using Newtonsoft.Json;
using SpacePewPew.Entities;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a light.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class LightData
	: EntityData
{
    /// <summary>
    /// Property to return the name of the light.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string Name
    {
	    get;
	    set;
    } = string.Empty;

	/// <summary>
	/// Property to return whether to use specular lighting or not.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public bool UseSpecular
	{
		get;
		set;
	}

    /// <summary>
    /// Property to return the type of light to be used.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public LightType Type
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the direction of the light (for spot and directional lights).
    /// </summary>
    [JsonProperty]
    public Vector3 Direction
    {
        // Direction is optional in JSON and stays at the zero vector when it is absent.
        get;
        set;
    }

	/// <summary>
	/// Property to return the color of the light with an Alpha value for the <see cref="Intensity">intensity</see>.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public GorgonColor Color
	{
	    get;
	    set;
	} = GorgonColor.White;

	/// <summary>
	/// Property to return the constant attenuation value.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The constant attenuation is the amount of light that should remain constant when it is created. The light intensity will never shrink below the
	/// attenuation, but rather it will be the minimum amount of light the pixel shader will receive from the light.
	/// </para>
	/// </remarks>
	[JsonProperty(Required = Required.DisallowNull)]
	public float ConstantAttenuation
	{
	    // The attenuation defaults are constant 1 and linear and quadratic 0, which gives a
	    // drop-off of 1 / (1 + 0*d + 0*d²) = 1, meaning no falloff until the values are changed.
	    get;
	    set;
	} = 1.0f;

	/// <summary>
	/// Property to return the linear attenuation.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public float LinearAttenuation
	{
	    get;
	    set;
	}

	/// <summary>
	/// Property to return the quadratic attenuation.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Attenuation is used to light falloff having the following equation: <c>intensity drop-off = 1.0 / (<see cref="ConstantAttenuation">constant attenuation</see> + (<see cref="LinearAttenuation">linear attenuation</see> * distance) + (<see cref="QuadraticAttenuation">quadratic attenuation</see> * distance * distance))</c>.
	/// </para>
	/// <para>
	/// Typically the <see cref="ConstantAttenuation"/> and <see cref="LinearAttenuation"/> values should remain small with a distance between 0 and 1. The
	/// <see cref="QuadraticAttenuation"/> is used to adjust the distance of light falloff.
	/// </para>
	/// <para>
	/// For a directional light, this value is ignored.
	/// </para>
	/// </remarks>
	[JsonProperty(Required = Required.DisallowNull)]
	public float QuadraticAttenuation
	{
	    get;
	    set;
	}

    /// <summary>
    /// Property to return the range of the light.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The full range of a light as described by its radius, diameter, width, height and depth properties.
    /// </para>
    /// <para>
    /// This value is overriden when the light is non-uniformaly uniaxial in size. For example, if the <c>width</c>, <c>height</c>, and <c>depth</c>.
    /// property values are set to their defaults then this value will be used.
    /// </para>
    /// </remarks>
    [JsonProperty(Required = Required.DisallowNull)]
    public float Range
    {
	    // Range defaults to the full range constant from Light.
	    get;
	    set;
    } = Light.FullRange;

	/// <summary>
	/// Property to return the intensity of the specular light.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public float Intensity
	{
		// Intensity, SpecularPower, Color, UseSpecular and Type are Required.Always, so a JSON
		// light that lacks any of them fails to load.
		get;
		set;
	} = 1.0f;

	/// <summary>
	/// Property to return the specular power when the light is a spot or point light.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public float SpecularPower
	{
	    get;
	    set;
	} = 64.0f;

	/// <summary>
	/// Property to return the render queues to draw using this light.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public string[] Queues
	{
		get;
		set;
	} = Array.Empty<string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="LightData"/> class.
    /// </summary>
    /// <param name="other">The other light to clone.</param>
    /// <param name="newName">The new name for the light.</param>
    public LightData(LightData other, string newName)
        : base(other)
    {
        // The light is deep-copied except for its name, which is replaced. The base constructor
        // clones the shared entity state.
        Name = newName;
		Type = other.Type;
		Direction = other.Direction;
	    Color = other.Color;
	    ConstantAttenuation = other.ConstantAttenuation;
	    LinearAttenuation = other.LinearAttenuation;
	    QuadraticAttenuation = other.QuadraticAttenuation;
	    Range = other.Range;
	    Intensity = other.Intensity;
	    UseSpecular = other.UseSpecular;
	    SpecularPower = other.SpecularPower;
		
		// The queue array is given its own copy, so the two lights can be edited independently.
		Queues = other.Queues.Length == 0 ? Array.Empty<string>() : new string[other.Queues.Length];

		for (int i = 0; i < other.Queues.Length; ++i)
		{
			Queues[i] = other.Queues[i];
		}

	}

	/// <summary>
	/// Initializes a new instance of the <see cref="LightData"/> class.
	/// </summary>
	[JsonConstructor]
    public LightData()
    {
    }
}
