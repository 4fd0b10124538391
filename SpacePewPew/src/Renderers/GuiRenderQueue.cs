/*
 * A render queue that starts enabled under a fixed internal name and holds an optional GUI canvas.
 */
using SpacePewPew.Components;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Renderers;

class GuiRenderQueue : RenderQueue
{
    public GuiCanvasComponent? Canvas { get; set; }

    internal GuiRenderQueue()
        : base(new RenderQueueData { Enabled = true, Name = "__GUI_QUEUE" })
    {
    }
}
