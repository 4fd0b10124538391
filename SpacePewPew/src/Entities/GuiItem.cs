using Gorgon.Animation;
using Gorgon.Core;
using Gorgon.Graphics.Core;
using Gorgon.Math;
using Gorgon.Renderers;
using Gorgon.UI;
using SharpDX;
using SpacePewPew.Components;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Entities;

/// <summary>
/// An entity that is intended to act as an interface for the game.
/// </summary>
public class GuiItem
    : Entity
{
    #region Variables.
    // The data containing information about the entity.
    private readonly GuiData _data;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the GUI canvas component for this entity.
    /// </summary>
    public GuiCanvasComponent Canvas
    {
        // The canvas is created once in the constructor and never replaced.
        get;
    }
    #endregion

    #region Methods.
    /// <inheritdoc/>
    protected override void OnApplyTransform(Gorgon2D renderer, Camera camera)
    {
        // Do nothing, because GUI handles its own transformation.
    }

    /// <summary>
    /// Function to clone this entity.
    /// </summary>
    /// <param name="name">The name for the entity.</param>
    /// <returns>The new entity instance.</returns>
    protected override Entity OnClone(string name) => new GuiItem(name, new GuiData(_data));
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="GuiItem"/> class.
    /// </summary>
    /// <param name="name">The name of the entity.</param>
    /// <param name="data">The data for the entity.</param>
    internal GuiItem(string name, GuiData data)
        : base(name, data)
    {
        // Kept so OnClone can copy this entity's GUI data into the clone.
        _data = data;

        // Created after the base constructor returns, so the canvas sees a fully set up transform
        // and data.
        Canvas = new GuiCanvasComponent(this);
    }
    #endregion
}
