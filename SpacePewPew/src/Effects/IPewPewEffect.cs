using System.Diagnostics.CodeAnalysis;
using Gorgon.Core;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;

namespace SpacePewPew.Effects;

/// <summary>
/// An effect on the renderer.
/// </summary>
/// <remarks>
/// This is the interface used for creating effects to render objects in game.
/// </remarks>
public interface IPewPewEffect
    : IGorgonNamedObject, IDisposable
{
    #region Properties.
    /// <summary>
    /// Property to set or return the quality setting for the effect.
    /// </summary>
    Quality Quality
    {
        // Quality.NotApplicable marks effects that have no quality levels.
        get;
        set;
    }

    /// <summary>
    /// Property to set or return whether the effect is enabled or not.
    /// </summary>
    bool IsEnabled
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return a list of supporting properties for this object.
    /// </summary>
    IReadOnlyDictionary<string, Type> PropertyInfo
    {
        // Names of the effect's tunable properties mapped to their value types, used for setting
        // them by name.
        get;
    }

    /// <summary>
    /// Property to return the type indicating that this effect is a post process effect or not.
    /// </summary>
    bool IsPostProcessEffect
    {
        // Post process effects run over a whole render target rather than per batch.
        get;
    }

    /// <summary>
    /// Property to return the type of shader that backs this effect.
    /// </summary>
    Type ShaderType
    {
        get;
    }
    #endregion
}
