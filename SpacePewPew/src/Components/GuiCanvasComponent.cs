using SpacePewPew.Entities;

namespace SpacePewPew.Components;

/// <summary>
/// The drawing surface of a <see cref="GuiItem"/>; its entity's code draws the GUI in <c>OnGuiRender</c>.
/// </summary>
public class GuiCanvasComponent
    : Component
{
    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="GuiCanvasComponent"/> class.
    /// </summary>
    /// <param name="item">The GUI item that owns this canvas.</param>
    internal GuiCanvasComponent(GuiItem item)
        : base(item)
    {
    }
    #endregion
}
