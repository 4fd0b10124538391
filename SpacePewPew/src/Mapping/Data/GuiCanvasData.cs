namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Data for a GUI canvas entity.
/// </summary>
public class GuiCanvasData
    : EntityData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GuiCanvasData"/> class.
    /// </summary>
    public GuiCanvasData()
    {
    }
}
