using System.Collections.Generic;
using System.Numerics;
using Gorgon.Core;
using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for an entity instance.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class EntityInstanceData<TD>
    where TD : EntityData
{
    /// <summary>
    /// Property to return the name of the entity.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string TemplateName
    {
        get;
        set;
    } = string.Empty;

	/// <summary>
	/// Property to return the name of this instance.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public string InstanceName
	{
		get;
		set;
	} = string.Empty;

	/// <summary>
	/// Property to return the name of the parent for the instance.
	/// </summary>
    [JsonProperty]
	public string? Parent
	{
		get;
		set;
	}

	/// <summary>
	/// Property to return whether or not this entity is enabled or not.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public bool IsEnabled
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Property to return whether or not this entity is visible or not.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public bool IsVisible
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Property to return the position of the entity.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public Vector2 Position
	{
		get;
		set;
	}

	/// <summary>
	/// Property to return the angle of the entity.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public float Angle
	{
		get;
		set;
	}

	/// <summary>
	/// Property to return the depth of the entity.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public float Depth
	{
		get;
		set;
	}

	/// <summary>
	/// Property to return the scale of the entity.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public Vector2 Scale
	{
		get;
		set;
	} = new(1.0f);

	/// <summary>
	/// Property to return the unit of parallax to use with the entity.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public int Parallax
	{
		get;
		set;
	} = 1;

	/// <summary>
	/// Property to return a list of code behind objects for the instance.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public CodeBehindData[] Code
	{
		get;
		set;
	} = Array.Empty<CodeBehindData>();

	/// <summary>
	/// Property to return a list of extra data for the entity instance.
	/// </summary>
	[JsonProperty(Required = Required.DisallowNull)]
	public (string key, object value)[] Data
	{
		get;
		set;
	} = Array.Empty<(string key, object value)>();

    /// <summary>
    /// A method called to allow for custom code to copy entity instance data to the final entity data object.
    /// </summary>
    /// <param name="data">The data object to store the instance in.</param>
    protected virtual void OnCopyToData(TD data)
    {
    }

    /// <summary>
    /// A method to copy the data from the instance to the data object.
    /// </summary>
    /// <param name="data">The data object to store the instance in.</param>
    internal void CopyToData(TD data)
    {
	    // The caller supplies the template's data object, and the instance values overwrite its
	    // identity, parent, flags and transform.
	    data.TemplateName = TemplateName;
	    data.Transform.Parent = Parent;
		data.IsEnabled = IsEnabled;
	    data.IsVisible = IsVisible;
	    // The 2D position and the Depth value are combined into one vector; for example, Position
	    // (10, 20) with Depth 0.5 gives (10, 20, 0.5).
	    data.Transform.Position = new Vector3(Position, Depth);
	    data.Transform.Scale = Scale;
	    data.Transform.Angle = Angle;
	    data.Transform.Parallax = Parallax;

	    // The instance Data array replaces the template data completely rather than being merged
	    // with it, and ToArray gives the target its own array.
	    data.Data = Data.ToArray();

	    // The base entity will have some code behind. This will push it into the
	    // instance.
	    var code = new List<CodeBehindData>(data.Code);

	    // If the code has duplicate entries (e.g. a class name that has already been found) then this function
	    // will throw an exception.
	    for (int codeIndex = 0; codeIndex < Code.Length; ++codeIndex)
	    {
		    // The instance's CodeBehindData objects are added to the target as they are, without
		    // copies. Setting IsStatic below therefore also changes this instance's own entries.
		    CodeBehindData component = Code[codeIndex];

		    // Duplicates are detected with an exact, case-sensitive match on both Assembly and
		    // ClassName. Template code comes first, and instance code that repeats it, or repeats
		    // itself, throws.
		    if (code.Any(item => string.Equals(item.Assembly, component.Assembly, StringComparison.Ordinal) &&
		                         string.Equals(item.ClassName, component.ClassName, StringComparison.Ordinal)))
            {
                throw new GorgonException(GorgonResult.CannotRead, $"Code module in entity '{component.Assembly}.{component.ClassName}' has a duplicate name in the instance code module list.");
            }

		    component.IsStatic = false;

		    code.Add(component);
	    }

	    // When neither the template nor the instance has any code, the target's existing array is
	    // kept.
	    if (code.Count > 0)
	    {
	        data.Code = code.ToArray();
        }

		// Subclasses run after every base field has been written, so they can override any of
		// them.
		OnCopyToData(data);
    }
}
