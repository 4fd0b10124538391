using System;
using Gorgon.Renderers;

namespace SpacePewPew.Renderers;

/// <summary>
/// The extension functions for <see cref="BlendModes"/>.
/// </summary>
public static class BlendModesExtensions
{
    /// <summary>
    /// Function to retrieve the 2D batch state for the current blending mode with depth testing.
    /// </summary>
    /// <param name="mode">The current blending mode.</param>
    /// <param name="depthWriteEnabled"><b>true</b> to enable depth writing, or <b>false</b> to disable.</param>
    /// <returns>
    /// The 2D batch state to apply for the sprite rendering process.
    /// </returns>
    public static Gorgon2DBatchState Get2DBatchState(this BlendModes mode, bool depthWriteEnabled) => mode switch
    {
        BlendModes.AdditiveBlend => depthWriteEnabled ? Gorgon2DBatchState.DepthEnabledAdditiveBlend : Gorgon2DBatchState.DepthReadAdditiveBlend,
        BlendModes.NoBlending => depthWriteEnabled ? Gorgon2DBatchState.DepthEnabledNoBlend : Gorgon2DBatchState.DepthReadNoBlend,
        BlendModes.AlphaBlend => depthWriteEnabled ? Gorgon2DBatchState.DepthEnabledPremultipliedBlend : Gorgon2DBatchState.DepthReadPremultipliedBlend,
        BlendModes.ModulatedAlphaBlend => depthWriteEnabled ? Gorgon2DBatchState.DepthEnabled : Gorgon2DBatchState.DepthRead,
        _ => depthWriteEnabled ? Gorgon2DBatchState.DepthEnabledPremultipliedBlend : Gorgon2DBatchState.DepthReadPremultipliedBlend
    };

    /// <summary>
    /// Function to retrieve the 2D batch state for the current blending mode.
    /// </summary>
    /// <param name="mode">The blending mode to retrieve the state for.</param>
    /// <returns>
    /// The 2D batch state for the mode.
    /// </returns>
    public static Gorgon2DBatchState Get2DBatchState(this BlendModes mode) => mode switch
    {
        BlendModes.AdditiveBlend => Gorgon2DBatchState.AdditiveBlend,
        BlendModes.NoBlending => Gorgon2DBatchState.NoBlend,
        BlendModes.AlphaBlend => Gorgon2DBatchState.PremultipliedBlend,
        BlendModes.ModulatedAlphaBlend => null,
        _ => Gorgon2DBatchState.PremultipliedBlend
    };
    
    /// <summary>
    /// Function to retrieve the blend mode based on a string.
    /// </summary>
    /// <param name="mode">The mode to evaluate.</param>
    /// <returns>The blend mode for the string.</returns>
    public static BlendModes GetBlendMode(this string mode)
    {
        // Null, empty or whitespace gives NoBlending.
        if (string.IsNullOrWhiteSpace(mode))
        {
            return BlendModes.NoBlending;
        }

        // The match is culture-sensitive and case-sensitive, so "additive" does not match and
        // falls through to NoBlending.
        if (string.Equals(mode, "Additive", StringComparison.CurrentCulture))
        {
            return BlendModes.AdditiveBlend;
        }

        if (string.Equals(mode, "Modulated", StringComparison.CurrentCulture))
        {
            return BlendModes.ModulatedAlphaBlend;
        }

        // "Premultiplied" maps to AlphaBlend, whose batch state is the premultiplied one.
        if (string.Equals(mode, "Premultiplied", StringComparison.CurrentCulture))
        {
            return BlendModes.AlphaBlend;
        }

        // Any other string, including "None" from GetDescription, gives NoBlending.
        return BlendModes.NoBlending;
    }

    /// <summary>
    /// Function to retrieve a description for the blending mode.
    /// </summary>
    /// <param name="mode">The mode to evaluate.</param>
    /// <returns>The description for the blend mode.</returns>
    public static string GetDescription(this BlendModes mode) => mode switch
    {
        BlendModes.AdditiveBlend => "Additive",
        BlendModes.NoBlending => "None",
        BlendModes.ModulatedAlphaBlend => "Modulated",
        BlendModes.AlphaBlend => "Premultiplied",
        _ => "Unknown"
    }; 
}
