using Gorgon.Core;
using Gorgon.Diagnostics;
using Newtonsoft.Json;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for code behind.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CodeBehindData
    : IEquatable<CodeBehindData>
{
    /// <inheritdoc/>
    public bool Equals(CodeBehindData other)
    {
        if (other is null)
        {
	        return false;
        }

        // This == is reference equality, because the class does not overload the operator. It is a
        // shortcut before the string comparisons.
        if (other == this)
        {
	        return true;
        }

        // Names are compared without regard to case. EntityInstanceData's duplicate check is
        // ordinal, so entries that differ only in case are equal here but not duplicates there.
        return string.Equals(Assembly, other.Assembly, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(ClassName, other.ClassName, StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc/>
    // Hashed in upper case, as Equals ignores case.
    public override int GetHashCode() => 281.GenerateHash(Assembly.ToUpperInvariant()).GenerateHash(ClassName.ToUpperInvariant());

    /// <summary>
    /// Property to return the assembly or library containing the class referenced as a code behind.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string Assembly
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return the full type name of a code behind type.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string ClassName
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Property to return whether the code behind has been enabled or not.
    /// </summary>
    [JsonProperty(Required = Required.Default)]
    public bool IsEnabled
    {
        // A missing IsEnabled value in JSON leaves this default of true.
        get;
        set;
    } = true;

    /// <summary>
    /// Property to return whether the code behind is static or not.
    /// </summary>
    public bool IsStatic
    {
        // IsStatic has no JsonProperty, so it is never saved or loaded. CopyToData sets it to
        // false for code that comes from an instance.
        get;
        set;
    } = true;

	/// <summary>
	/// Initializes a new instance of the <see cref="CodeBehindData"/> class.
	/// </summary>
	/// <param name="other">The other object to copy.</param>
	public CodeBehindData(CodeBehindData other)
	{
		// IsStatic is not copied, so a clone always starts with IsStatic set to true.
		Assembly = other.Assembly;
		ClassName = other.ClassName;
		IsEnabled = other.IsEnabled;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CodeBehindData"/> class.
    /// </summary>
    [JsonConstructor]
    public CodeBehindData()
    {
    }
}
