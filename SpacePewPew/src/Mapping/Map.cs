using System.Collections.ObjectModel;
using Gorgon.Diagnostics;
using Gorgon.Graphics;
using Gorgon.Renderers;
using Gorgon.UI;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Properties;
using SpacePewPew.Renderers;

namespace SpacePewPew.Mapping;

/// <summary>
/// A map data structure.
/// </summary>
public class Map
{
    /// <summary>
    /// The name of the render queue that contains GUI items.
    /// </summary>
    public const string GuiQueueName = "__GUI_QUEUE";

    /// <summary>
    /// The name of the render queue that contains draw call items from depth testing.
    /// </summary>
    public const string DepthQueueName = "__DEPTH_QUEUE";

    /// <summary>
    /// Property to return the data structure for this map.
    /// </summary>
    internal MapData Data
    {
        get;
    }

    /// <summary>
    /// Sprite components are kept in a plain list rather than an observable collection, so changes
    /// to it raise no change notifications.
    /// </summary>
    internal List<SpriteComponent> SpriteComponents { get; } = [];

    /// <summary>
    /// Property to return the render queue that handles <see cref="GuiItem"/> objects.
    /// </summary>
    internal GuiRenderQueue GuiQueue
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the render queue that handles sorting of body components so they can be drawn in the correct order.
    /// </summary>
    internal RenderQueue DepthQueue
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the version of the map.
    /// </summary>
    public Version Version => Data.Version;

    /// <summary>
    /// Property to return the name of the map.
    /// </summary>
    public string Name { get; set; } = $"Unnamed map {Guid.NewGuid():N}";

    /// <summary>
    /// Property to set or return the camera that is assigned to the map.
    /// </summary>
    public Camera MainCamera
    {
        get;
        set;
    }

    /// <summary>
    /// Property to set or return the ambient color of the map.
    /// </summary>
    public GorgonColor AmbientColor { get; set; } = GorgonColor.BlackTransparent;

    /// <summary>
    /// Property to return the list of entities assigned to the map.
    /// </summary>
    public ObservableCollection<Entity> Entities { get; } = [];

    /// <summary>
    /// Property to return the entities attached to the default AABB physics world.
    /// </summary>
    public ObservableCollection<IAabbEntity> AabbColliders { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="SpriteEntity"/> objects assigned to the map.
    /// </summary>
    public ObservableCollection<SpriteEntity> Sprites { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="MapLayer"/> objects assigned to the map.
    /// </summary>
    public ObservableCollection<MapLayer> Layers { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="Planet"/> objects assigned to the map.
    /// </summary>
    public ObservableCollection<Planet> Planets { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="Ship"/> objects assigned to the map.
    /// </summary>
    public ObservableCollection<Ship> Ships { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="Star"/> objects assigned to the map.
    /// </summary>
    public ObservableCollection<Star> Stars { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="GuiItem"/> objects assigned to the map.
    /// </summary>
    public ObservableCollection<GuiItem> GuiItems { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="Light"/> objects assigned to the map.
    /// </summary>
    public ObservableCollection<Light> Lights { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="Camera"/> objects assigned to the map.
    /// </summary>
    public ObservableCollection<Camera> Cameras { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="RenderQueue"/> objects that govern the order in which entities get rendered.
    /// </summary>
    public ObservableCollection<RenderQueue> RenderQueues { get; } = [];

    /// <summary>
    /// Property to return the list of <see cref="CodeBehindComponent"/> objects assigned to this map.
    /// </summary>
    internal ObservableCollection<CodeBehindComponent> CodeModules { get; } = [];

    /// <summary>Initializes a new instance of the <see cref="Map"/> class.</summary>
    /// <param name="data">The data structure used to supply the data for this map.</param>
    public Map(MapData data)
    {
        // The map keeps the data it was built from, and Version is read from it on every access
        // rather than copied here.
        Data = data;

        Name = data.DisplayName;
        AmbientColor = data.AmbientColor;

        // The GUI queue is looked up by name, ignoring case, so a stored queue named with any
        // casing of the reserved GUI name supplies its enabled state and post process effects.
        RenderQueueData guiQueueData = data.RenderQueues.FirstOrDefault(item => string.Equals(item.Name, GuiQueueName, StringComparison.OrdinalIgnoreCase));
        if (guiQueueData is not null)
        {
            GuiQueue = new GuiRenderQueue
            {
                IsEnabled = guiQueueData.Enabled,
                PostProcessEffects = guiQueueData.PostProcessEffects
            };
        }
        else
        {
            // Without stored settings for the GUI queue, a default GUI queue is still created, so
            // GuiQueue is never null after construction.
            GuiQueue = new GuiRenderQueue();
        }

        // The depth queue is always built here with no blending and is never read from the map
        // data, so stored settings under its reserved name have no effect.
        DepthQueue = new RenderQueue(new RenderQueueData
        {
            Name = DepthQueueName,
            BlendingMode = BlendModes.NoBlending,
            Enabled = true
        });

        ObservableCollection<RenderQueue> renderQueues = [];
        for (int i = 0; i < data.RenderQueues.Length; ++i)
        {
            RenderQueueData queueData = data.RenderQueues[i];

            // The reserved GUI and depth queues are left out of RenderQueues because they are held
            // in their own properties; listing them again would make them appear twice.
            if ((string.Equals(queueData.Name, GuiQueueName, StringComparison.OrdinalIgnoreCase))
                || (string.Equals(queueData.Name, DepthQueueName, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            // Queue names must be unique regardless of case: the first entry wins and later ones
            // are only logged at verbose level and dropped. For example, "Stars" followed by
            // "STARS" keeps only "Stars".
            if (renderQueues.Any(item => string.Equals(item.Name, queueData.Name, StringComparison.OrdinalIgnoreCase)))
            {
                GorgonApplication.Log.Print($"WARNING: A render queue with the name '{queueData.Name}' is already defined. Skipping.", LoggingLevel.Verbose);

                continue;
            }

            renderQueues.Add(new RenderQueue(queueData));
        }

        // The filtered list replaces the empty initial collection, and the order of the stored
        // data is kept, minus reserved and duplicate names.
        RenderQueues = renderQueues;
    }
}
