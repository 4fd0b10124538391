using System.Numerics;
using Gorgon.Editor.Animations;
using SpacePewPew.Components;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;

namespace SpacePewPew.Mapping;

/// <summary>
/// A factory that handles creation of map object instances.
/// </summary>
/// <remarks>
/// This will create all the map object instances with preset resources for the objects.
/// </remarks>
public static class MapObjectFactory
{
    #region Methods
    /// <summary>Function to create a new <see cref="Camera" /> instance.</summary>
    /// <param name="cameraData">The data used to populate the camera.</param>
    /// <returns>A new <see cref="Camera"/>.</returns>
    public static Camera CreateCamera(CameraData cameraData) => new(cameraData);

    /// <summary>Function to create a new <see cref="Light" /> instance.</summary>
    /// <param name="lightData">The data used to populate the light.</param>
    /// <returns>A new <see cref="Light"/>.</returns>
    public static Light CreateLight(LightData lightData) => new(lightData);

    /// <summary>Function to create a new <see cref="Ship" /> instance.</summary>
    /// <param name="name">The name of the object.</param>
    /// <param name="shipData">The data used to populate the ship.</param>
    /// <param name="resources">The map resource manager.</param>
    /// <returns>A new <see cref="Ship"/>.</returns>
    public static Ship CreateShip(string name, ShipData shipData, IMapResources resources) => new(name, shipData, resources);

    /// <summary>Function to create a new <see cref="Star" /> instance.</summary>
    /// <param name="name">The name of the object.</param>
    /// <param name="starData">The data used to populate the star.</param>
    /// <param name="resources">The map resource manager.</param>
    /// <returns>A new <see cref="Star"/>.</returns>
    public static Star CreateStar(string name, StarData starData, IMapResources resources) => new(name, starData, resources);

    /// <summary>Function to create a new <see cref="Planet"/> instance.</summary>
    /// <param name="name">The name of the object.</param>
    /// <param name="planetData">The data used to populate the planet.</param>
    /// <param name="resources">The map resource manager.</param>
    /// <returns>A new <see cref="Planet"/>.</returns>
    public static Planet CreatePlanet(string name, PlanetData planetData, IMapResources resources) => new(name, planetData, resources);

    /// <summary>Function to create a new <see cref="MapLayer" /> instance.</summary>
    /// <param name="layerData">The data used to populate the layer.</param>
    /// <param name="resources">The map resource manager.</param>
    /// <returns>A new <see cref="MapLayer"/>.</returns>
    public static MapLayer CreateLayer(MapLayerData layerData, IMapResources resources)
    {
        // Layers take their name from the layer data rather than a separate argument, and their
        // anchor is forced to the origin regardless of what the data holds.
        return new MapLayer(layerData.Name, layerData, resources)
        {
            Transform =
            {
                Anchor = Vector2.Zero
            }
        };
    }

    /// <summary>Function to create a new <see cref="SpriteEntity" /> instance.</summary>
    /// <param name="name">The name of the object.</param>
    /// <param name="spriteData">The data used to populate the sprite.</param>
    /// <param name="resources">The map resource manager.</param>
    /// <returns>A new <see cref="SpriteEntity"/>.</returns>
    public static SpriteEntity CreateSprite(string name, SpriteEntityData spriteData, IMapResources resources) => new(name, spriteData, resources);

    /// <summary>Function to create a new <see cref="GuiItem"/> instance.</summary>
    /// <param name="name">The name of the object.</param>
    /// <param name="guiData">The data used to populate the GUI item.</param>
    /// <returns>The new <see cref="GuiItem"/> instance.</returns>
    public static GuiItem CreateGuiItem(string name, GuiData guiData) => new(name, guiData);

    /// <summary>Function to create a new <see cref="RenderQueue"/>.</summary>
    /// <param name="data">The data used to set up the render queue.</param>
    /// <returns>The new <see cref="RenderQueue"/> instance.</returns>
    public static RenderQueue CreateRenderQueue(RenderQueueData data) => new(data);

    /// <summary>Function to create a new <see cref="MapSubLayerComponent"/> instance.</summary>
    /// <param name="parent">The <see cref="MapLayer"/> to act as the parent to this sub layer.</param>
    /// <param name="data">The data used to populate the sub-layer.</param>
    /// <param name="resources">The map resource manager.</param>
    /// <returns>A new <see cref="MapSubLayerComponent"/></returns>
    public static MapSubLayerComponent CreateSubLayerComponent(MapLayer parent, MapSubLayerData data, IMapResources resources) => new(parent, data, resources);
    #endregion
}
