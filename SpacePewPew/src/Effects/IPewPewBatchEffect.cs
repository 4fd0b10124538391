using System.Diagnostics.CodeAnalysis;
using Gorgon.Core;
using Gorgon.Graphics;
using Gorgon.Renderers;

namespace SpacePewPew.Effects;

/// <summary>
/// An effect for the 2D Gorgon Renderer.
/// </summary>
/// <remarks>
/// This is the interface used for creating effects for the renderer.
/// </remarks>
public interface IPewPewBatchEffect
    : IPewPewEffect
{
    #region Methods.
    /// <summary>
    /// Called before primitives are rendered.
    /// </summary>
    /// <param name="gBuffer">The currently assigned G-Buffer.</param>
    /// <param name="batchState">The current state applied to the renderer.</param>
    void Begin(Gorgon2DGBuffer gBuffer, Gorgon2DBatchState batchState);

    /// <summary>
    /// Called after primitives are rendered.
    /// </summary>
    void End();
    #endregion
}
