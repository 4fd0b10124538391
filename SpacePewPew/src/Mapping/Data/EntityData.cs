using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for an entity.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class EntityData
{
    /// <summary>
    /// Property to return the optional collider for the entity.
    /// </summary>
    [JsonProperty]
    public CollisionComponentData? Collider
    {
        get;
        set;
    }

	/// <summary>
	/// Property to return whether the entity is enabled or not.
	/// </summary>
    [JsonProperty(Required = Required.Always)]
	public bool IsEnabled
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Property to return whether the entity is visible or not.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public bool IsVisible
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Property to return the transformation data for the entity.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public TransformData Transform
	{
		get;
		set;
	} = new();

	/// <summary>
	/// Property to return an array of key/value pair data to provide arbitrary data.
	/// </summary>
	/// <remarks>
	/// This allows other data structures to be provided without having to strongly type all data (assuming they are not known).
	/// </remarks>
	[JsonProperty]
	public (string key, object value)[] Data
	{
		// Tuple values are stored as object, so the element type is not preserved by the copy.
		get;
		set;
	} = Array.Empty<(string key, object value)>();

	/// <summary>
	/// Property to return an array of code behind for the entity.
	/// </summary>
	[JsonProperty]
	public CodeBehindData[] Code
	{
		get;
		set;
	} = Array.Empty<CodeBehindData>();

	/// <summary>
	/// Property to return the name of the template that this entity was created from.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This property is primarily for entities that are instanced as map entities. It is only set when the entity is loaded from an instance, otherwise it is empty.
	/// </para>
	/// </remarks>
	public string TemplateName
	{
		// TemplateName is not serialized. It is filled in only by EntityInstanceData.CopyToData.
		get;
		set;
	} = string.Empty;

	/// <summary>
	/// Initializes a new instance of the <see cref="EntityData"/> class.
	/// </summary>
	/// <param name="other">The other entity to clone.</param>
	protected EntityData(EntityData other)
	{
	    IsEnabled = other.IsEnabled;
	    IsVisible = other.IsVisible;
	    Transform = new TransformData(other.Transform);
		// The Data and Code arrays are sized here and filled after the collider copy. The empty
		// case shares Array.Empty.
		Data = other.Data.Length == 0 ? Array.Empty<(string key, object value)>() : new (string key, object value)[other.Data.Length];
		Code = other.Code.Length == 0 ? Array.Empty<CodeBehindData>() : new CodeBehindData[other.Code.Length];

		// The collider is copied only when one is present; otherwise it stays null.
		if (other.Collider is not null)
        {
			Collider = new CollisionComponentData(other.Collider);
        }

		for (int i = 0; i < other.Data.Length; ++i)
	    {
		    // Tuples are copied by value, but each object value is shared between the source and
		    // the clone.
		    Data[i] = other.Data[i];
	    }

	    for (int i = 0; i < other.Code.Length; ++i)
	    {
		    // Code entries are cloned one by one, so instance code marked non-static in the clone
		    // cannot change the source entries.
		    Code[i] = new CodeBehindData(other.Code[i]);
	    }
	}

#nullable disable
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityData"/> class.
    /// </summary>
    protected EntityData()
#nullable enable
    {
    }
}
