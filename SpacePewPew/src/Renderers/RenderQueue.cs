using SpacePewPew.Components;
using SpacePewPew.Mapping.Data;
using static SpacePewPew.PewPew;

namespace SpacePewPew.Renderers;

/// <summary>
/// A queue of rendering objects to render (or not render) in a specified order.
/// </summary>
/// <remarks>
/// <para>
/// Render queues are meant to group renderables together for a specific rendering pass. For example, if you have a queue of renders for cameras, but one
/// specific camera needs a specific version of a sprite, then add the item to the queue for only that camera.
/// </para>
/// <para>
/// The majority of the work done by <see cref="PewPew"/> is rendering based. Therefore, the renderers and queues are designed to work as fast as possible to 
/// present the data it is instructed to draw.
/// </para>
/// </remarks>
public class RenderQueue
{
    /// <summary>
    /// The maximum amount of render queues that can exist at run time.
    /// </summary>
    public const int MaxRenderQueues = 256;

    /// <summary>
    /// The internal queue data for serialization.
    /// </summary>
    private readonly RenderQueueData _data;
    /// <summary>
    /// List of light entities to render for the queue.
    /// </summary>
    internal List<Entities.Light> Lights { get; } = [];
    /// <summary>
    /// List of sprites to render for the queue.
    /// </summary>
    internal List<SpriteComponent> SpriteRenderables { get; } = [];
    /// <summary>
    /// List of map sub layers to render for the queue.
    /// </summary>
    internal List<MapSubLayerComponent> LayerRenderables { get; } = [];

    /// <summary>
    /// Property to return the name of the queue.
    /// </summary>
    /// <remarks>This value cannot be null, empty, or consist of blank spaces.</remarks>
    public string Name
    {
        // The setter does not check the name; only the constructor rejects a null or blank name.
        get => _data.Name;
        set => _data.Name = value;
    }

    /// <summary>
    /// Property to return whether there is data in the queue to render.
    /// </summary>
    public bool HasData => (LayerRenderables.Count > 0) || (SpriteRenderables.Count > 0);

    /// <summary>
    /// Property to return whether the queue is enabled for rendering.
    /// </summary>
    /// <remarks>
    /// When disabled, the queue is completely ignored during processing and will not have objects culled, or be rendered.
    /// </remarks>
    public bool IsEnabled
    {
        get => _data.Enabled;
        set => _data.Enabled = value;
    }

    /// <summary>
    /// Property to set or return whether the renderers should wait to submit this queue for actual rendering.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Normally, render queues will render up until a blend mode switch, or a post process effect.
    /// </para>
    /// <para>
    /// Occasionally, a queue may require data to be built up prior to rendering, but second reneder queues or cameras may need to use that intermediate
    /// data. Turning on deferred rendering allows the output of the queue to accumulate resulti into a queue until such time as all queues are processed
    /// and ready to render.
    /// </para>
    /// <para>
    /// For example, deferred rendering is required for queues that need to write directly to the depth buffer. This is because the depth write needs
    /// to be submitted in a batch prior to actual rendering. However, if we accumulate the contents of the queue, then all the
    /// queues that need that intermediate data can render with the proper depth form the GBuffer.
    /// </para>
    /// </remarks>
    public bool Deferred
    {
        get => _data.Deferred;
        set => _data.Deferred = value;
    }

    /// <summary>
    /// Property to set or return a collection of post process effects that will be run on the queue prior to rendering onto the screen.
    /// </summary>
    /// <remarks>
    /// Post process effects are run in the order that they exist in this collection. Removing items from the collection, or reordering them will run
    /// the effects in a newly specified order.
    /// </remarks>
    public IReadOnlyList<string> PostProcessEffects
    {
        get => _data.PostProcessEffects;
        // Stores a copy of the given list, so later changes to the caller's collection do not
        // alter the queue's effects.
        set => _data.PostProcessEffects = [.. value];
    }

    /// <summary>
    /// Property to set or return the blending mode for the queue.
    /// </summary>
    public BlendModes BlendingMode
    {
        get => _data.BlendingMode;
        set => _data.BlendingMode = value;
    }

    /// <summary>
    /// Property to return the number of times the queue was rendered per frame.
    /// </summary>
    internal int RenderCount { get; set; }

    /// <summary>
    /// Function to return the data required to serialize the queue.
    /// </summary>
    /// <returns>The render queue's serializable data.</returns>
    [return: NotNull]
    public RenderQueueData GetData() => _data;

    /// <summary>
    /// Initializes a new instance of the <see cref="RenderQueue" /> class.
    /// </summary>
    /// <param name="data">The serialized data for the queue.</param>
    internal RenderQueue(RenderQueueData data)
    {
        // A queue without a name is rejected here, before the data is kept.
        if (string.IsNullOrWhiteSpace(data.Name))
        {
            throw new ArgumentException("The name of the queue must not be empty.", nameof(data));
        }

        // The data object is kept by reference, so every property setter writes straight into the
        // serializable data.
        _data = data;
    }
}
