/*
 * Loads a map file into a Map plus its resource caches, and writes map data back out as JSON. In
 * LoadAsync the map's dependency groups are read first. Textures, shaders, sprites and animations
 * are then preloaded into caches, and cameras, lights and layers are built in place. Planets,
 * stars, ships, sprite entities and GUI items are built on parallel worker tasks, and their code
 * is compiled once everything has been added to the map. Every FileOpened event reuses one args
 * object whose Path is overwritten before each raise. An interlocked flag allows only one load per
 * provider at a time.
 */
using System.Runtime.CompilerServices;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Gorgon.Diagnostics;
using Newtonsoft.Json;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;
using SpacePewPew.Effects;
using Gorgon.Animation;
using Gorgon.Collections;
using Gorgon.Core;
using Gorgon.Graphics.Core;
using Gorgon.IO;
using Gorgon.Renderers;
using Gorgon.UI;

namespace SpacePewPew.Mapping.IO;

/// <summary>
/// A provider for map files
/// </summary>
public class MapProvider
{
    #region Constants.
    /// <summary>
    /// The name of the group that holds layers dependencies.
    /// </summary>
    public const string LayerGroup = "Layers";
    /// <summary>
    /// The name of the group that holds planet dependencies.
    /// </summary>
    public const string PlanetsGroup = "PlanetData";
    /// <summary>
    /// The name of the group that holds the sun dependencies.
    /// </summary>
    public const string StarsGroup = "StarData";
    /// <summary>
    /// The name of the group that holds the ship dependencies.
    /// </summary>
    public const string ShipsGroup = "ShipData";
    /// <summary>
    /// The name of the group that holds the light dependencies.
    /// </summary>
    public const string LightGroup = "Lights";
    /// <summary>
    /// The name of the group that holds shader dependencies.
    /// </summary>
    public const string ShadersGroup = "Shaders";
    /// <summary>
    /// The name of the group that holds gui dependencies.
    /// </summary>
    public const string GuiGroup = "GuiData";
    /// <summary>
    /// THe name of the group that holds sprite data dependencies.
    /// </summary>
    public const string SpriteGroup = "SpriteData";
    #endregion

    #region Variables.
    // The renderer used to create textures.
    private readonly Gorgon2D _renderer;
    // Flag to indicate that we're attempting to load a map.
    private int _isLoading;
    // The map file system interface.
    private readonly IMapLoader _fileSystem;
    // The arguments for the FileOpen event.
    private readonly FileOpenedArgs _fileOpenedArgs = new();
    #endregion

    #region Events.
    /// <summary>
    /// Event raised when a map file has been successfully opened.
    /// </summary>
    /// <remarks>
    /// This will supply the path to the map file and the data <see cref="Stream"/> to be used to read the information from the map.
    /// </remarks>
    public event EventHandler<FileOpenedArgs> FileOpened;
    #endregion

    #region Methods.
    /// <summary>
    /// Function to set up the map layers.
    /// </summary>
    /// <param name="layerSchemas">The list of layer schemas from the map file to load.</param>
    /// <param name="renderQueues">The list of available render queues.</param>
    /// <param name="resources">The map resources/</param>
    /// <returns>A list of loaded map layers, or an empty list if there are no layers defined.</returns>
    private static IReadOnlyList<MapLayer> GetLayers(IReadOnlyList<MapLayerData> layerSchemas,
                                                     IReadOnlyList<RenderQueue> renderQueues,
                                                     IMapResources resources)
    {            
        // An empty schema list returns the shared empty array without allocating a list.
        if (layerSchemas.Count == 0)
        {
            return Array.Empty<MapLayer>();
        }            

        List<MapLayer> result = new();

        // Layers keep the order of the schemas, minus any duplicates that are skipped.
        for (int i = 0; i < layerSchemas.Count; ++i)
        {
            MapLayerData schema = layerSchemas[i];

            GorgonApplication.Log.Print($"Loading layer '{schema.Name}'...", LoggingLevel.Verbose);
                    
            // Names are compared case-insensitively against layers already accepted, so the first
            // schema wins. For example, "Background" followed by "background" keeps only the
            // first.
            if (result.Any(item => string.Equals(item.Name, schema.Name, StringComparison.OrdinalIgnoreCase)))
            {
                GorgonApplication.Log.Print($"ERROR: Another map layer with the name '{schema.Name}' already exists for this map. Skipping...",
                                            LoggingLevel.Simple);
                continue;
            }
                    
            // The layer is built before its queues are checked, and missing queues only produce a
            // warning. A layer whose queue names match nothing is still added.
            MapLayer layer = MapObjectFactory.CreateLayer(schema, resources);

            // Counts how many of the layer's queue names match an available queue, ignoring case.
            // For example, names "main", "ui" and "fx" against queues "Main" and "UI" give 2 of 3,
            // so the warning is logged.
            if (schema.Queues.Count(item => renderQueues.Any(item2 => string.Equals(item, item2.Name, StringComparison.OrdinalIgnoreCase))) != schema.Queues.Length)
            {
                GorgonApplication.Log.Print($"WARNING: The layer '{schema.Name}' has render queues that do not exist.",
                                            LoggingLevel.Intermediate);
            }
                    
            result.Add(layer);
        }

        return result;
    }
    #region Planets

    /// <summary>
    /// Builds one Planet per instance whose template name matches a file in the planet group. Each
    /// result is paired with that template file so the caller can raise FileOpened for it later.
    /// </summary>
    private Task<IReadOnlyList<(Planet Entity, string Template)>> GetPlanetsAsync(
        IReadOnlyDictionary<string, IReadOnlyList<string>> dependencies,
        IMapResources resources,
        IReadOnlyList<EntityInstanceData<PlanetData>> instanceData)
    {
        // A missing, null or empty planet group yields an already completed task with an empty
        // list, and no worker is queued.
        if ((!dependencies.TryGetValue(PlanetsGroup, out IReadOnlyList<string> files))
            || (files is null)
            || (files.Count == 0))
        {
            return Task.FromResult((IReadOnlyList<(Planet, string)>)Array.Empty<(Planet, string)>());
        }

        // The work runs on a pool thread, so the file system and factory are used off the calling
        // thread and alongside the other entity tasks started by LoadAsync.
        return Task.Run(() =>
        {
            List<(Planet Entity, string Template)> result = new();

            for (int i = 0; i < files.Count; ++i)
            {
                string file = files[i];
                GorgonApplication.Log.Print($"Loading planet '{file}'...", LoggingLevel.Verbose);

                // Each template file is read once, however many instances refer to it.
                PlanetData data = _fileSystem.GetMapData<PlanetData>(file);

                // Only instances whose TemplateName equals the file path, ignoring case, are
                // built. A template with no instances produces no planet.
                foreach (EntityInstanceData<PlanetData> instance in instanceData.Where(item => string.Equals(item.TemplateName,
                                                                                                              file,
                                                                                                              StringComparison.OrdinalIgnoreCase)))
                {
                    // Each instance gets its own PlanetData built from the template, and the
                    // instance values are applied to that object instead of to the shared
                    // template.
                    var entityData = new PlanetData(data);                            
                    instance.CopyToData(entityData);

                    Planet planet = MapObjectFactory.CreatePlanet(instance.InstanceName, entityData, resources);
                            
                    result.Add((planet, file));
                }
            }

            return (IReadOnlyList<(Planet Entity, string Template)>)result;
        });
    }
    #endregion

    #region Ships

    /// <summary>
    /// Works like GetPlanetsAsync, but for the ship group and ShipInstanceData. Ships are built
    /// through MapObjectFactory.CreateShip and returned with their template file.
    /// </summary>
    private Task<IReadOnlyList<(Ship Entity, string Template)>> GetShipsAsync(
        IReadOnlyDictionary<string, IReadOnlyList<string>> dependencies,
        IMapResources resources,
        IReadOnlyList<ShipInstanceData> instanceData)
    {
        // As with planets, a missing, null or empty ship group returns a completed empty result.
        if ((!dependencies.TryGetValue(ShipsGroup, out IReadOnlyList<string> files))
            || (files is null)
            || (files.Count == 0))
        {
            return Task.FromResult((IReadOnlyList<(Ship, string)>)Array.Empty<(Ship, string)>());
        }

        return Task.Run(() =>
        {
            var result = new List<(Ship Entity, string Template)>();

            for (int i = 0; i < files.Count; ++i)
            {
                string file = files[i];
                GorgonApplication.Log.Print($"Loading ship '{file}'...", LoggingLevel.Verbose);

                ShipData data = _fileSystem.GetMapData<ShipData>(file);

                // Every instance is scanned for each file. Those whose template name differs,
                // ignoring case, are skipped, so the cost is files times instances.
                foreach (ShipInstanceData instance in instanceData)
                {
                    if (!string.Equals(instance.TemplateName, file, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // A fresh ShipData per instance keeps the instance's overrides off the
                    // template read above.
                    var entityData = new ShipData(data);
                    instance.CopyToData(entityData);

                    Ship entity = MapObjectFactory.CreateShip(instance.InstanceName, entityData, resources);
                            
                    result.Add((entity, file));

                }
            }

            return (IReadOnlyList<(Ship Entity, string Template)>)result;
        });
    }
    #endregion

    #region Sprites

    /// <summary>
    /// Generic builder for sprite-based entities, used for stars and plain sprite entities. Both
    /// the data type and the entity type are constructed through reflection from their assemblies.
    /// Matched instances yield one entity each. A template file with no instances still yields one
    /// entity, named after the file and built from the template data.
    /// </summary>
    private Task<IReadOnlyList<(T Entity, string Template)>> GetSpritesAsync<T, TD>(
        string groupName,
        IReadOnlyDictionary<string, IReadOnlyList<string>> dependencies,
        IMapResources resources,
        IReadOnlyList<EntityInstanceData<TD>> instanceData)
        where T : SpriteEntity
        where TD : SpriteEntityData, new()
    {
        // The group name is supplied by the caller, so the same method serves any sprite group. A
        // missing or empty group returns a completed empty list.
        if ((!dependencies.TryGetValue(groupName, out IReadOnlyList<string> files))
            || (files is null)
            || (files.Count == 0))
        {
            return Task.FromResult((IReadOnlyList<(T, string)>)Array.Empty<(T, string)>());
        }

        return Task.Run(() =>
        {
            List<(T Entity, string Template)> result = new();

            for (int i = 0; i < files.Count; ++i)
            {
                string file = files[i];
                GorgonApplication.Log.Print($"Loading sprite '{file}'...", LoggingLevel.Verbose);

                TD data = _fileSystem.GetMapData<TD>(file);

                Type entityType = typeof(T);
                Type dataType = typeof(TD);

                // Counts entities actually built for this file. It decides below whether the file
                // gets a template-only entity.
                int createdCount = 0;
                foreach (EntityInstanceData<TD> instance in instanceData.Where(item => string.Equals(item.TemplateName, file, StringComparison.OrdinalIgnoreCase)))
                {
                    // Calls a constructor of TD that takes the template data as its single
                    // argument. Public and non-public instance constructors are both allowed, and
                    // a null result skips only this instance.
                    var entityData = (TD)dataType.Assembly.CreateInstance(dataType.FullName, false, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, new object[] { data }, null, null);

                    if (entityData is null)
                    {
                        GorgonApplication.Log.Print($"WARNING: The sprite entity type '{dataType.FullName}' could not be created. Skipping.", LoggingLevel.Verbose);
                        continue;
                    }

                    instance.CopyToData(entityData);

                    // The entity constructor must accept the instance name, the instance data and
                    // the resources, in that order.
                    var entity = (T)entityType.Assembly.CreateInstance(entityType.FullName, false, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, new object[] { instance.InstanceName, entityData, resources }, null, null);

                    if (entity is null)
                    {
                        GorgonApplication.Log.Print($"WARNING: The sprite object '{entityType.FullName}' could not be created. Skipping.", LoggingLevel.Verbose);
                        continue;
                    }

                    result.Add((entity, file));
                    ++createdCount;
                }

                // If at least one instance was built, the file is done. For example, a star file
                // with two instances gives two stars, and one with none falls through to the
                // fallback below.
                if (createdCount > 0)
                {
                    continue;
                }

                // The fallback entity uses the file path as its name and the unmodified template
                // data. Its constructor signature matches the one above, with the template in
                // place of the instance data.
                var theEntity = (T)entityType.Assembly.CreateInstance(entityType.FullName, false, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, new object[] { file, data, resources }, null, null);

                if (theEntity is null)
                {
                    GorgonApplication.Log.Print($"WARNING: The sprite object '{entityType.FullName}' could not be created. Skipping.", LoggingLevel.Verbose);
                    continue;
                }

                result.Add((theEntity, file));
            }

            return (IReadOnlyList<(T Entity, string Template)>)result;
        });
    }
    #endregion

    #region GUI Items
    /// <summary>
    /// Function to load the GUI and their respective instances.
    /// </summary>
    /// <param name="dependencies">The files to enumerate.</param>
    /// <param name="instanceData">The GUI instance data.</param>
    /// <returns>A list of the GUI items and the templates they were created from.</returns>
    private Task<IReadOnlyList<(GuiItem Entity, string Template)>> GetGuiItemsAsync(
        IReadOnlyDictionary<string, IReadOnlyList<string>> dependencies,
        IReadOnlyList<EntityInstanceData<GuiData>> instanceData)
    {
        // Same pattern as planets but for the GUI group. GUI items are built without the map
        // resources.
        if ((!dependencies.TryGetValue(GuiGroup, out IReadOnlyList<string> files))
            || (files is null)
            || (files.Count == 0))
        {
            return Task.FromResult((IReadOnlyList<(GuiItem, string)>)Array.Empty<(GuiItem, string)>());
        }

        return Task.Run(() =>
        {
            List<(GuiItem Entity, string Template)> result = new();

            for (int i = 0; i < files.Count; ++i)
            {
                string file = files[i];
                GorgonApplication.Log.Print($"Loading GUI Item '{file}'...", LoggingLevel.Verbose);

                GuiData data = _fileSystem.GetMapData<GuiData>(file);

                foreach (EntityInstanceData<GuiData> instance in instanceData.Where(item => string.Equals(item.TemplateName,
                                                                                                          file,
                                                                                                          StringComparison.OrdinalIgnoreCase)))
                {
                    // Each GUI instance gets its own GuiData built from the template before its
                    // values are copied in.
                    var entityData = new GuiData(data);                            
                    instance.CopyToData(entityData);

                    GuiItem entity = MapObjectFactory.CreateGuiItem(instance.InstanceName, entityData);
                            
                    result.Add((entity, file));
                }
            }

            return (IReadOnlyList<(GuiItem Entity, string Template)>)result;
        });
    }
    #endregion

    #region Lights
    /// <summary>
    /// Function to retrieve the individual lights for a map.
    /// </summary>
    /// <param name="lightSchemas">The list of light schemas from the map file.</param>
    /// <returns>A list of lights</returns>
    private static IReadOnlyList<Light> GetLights(IReadOnlyList<LightData> lightSchemas)
    {
        // An empty list returns the shared empty array before anything is logged.
        if (lightSchemas.Count == 0)
        {
            return Array.Empty<Light>();
        }

        GorgonApplication.Log.Print("Loading lights...", LoggingLevel.Verbose);

        // Keying on the name with a case-insensitive comparer gives O(1) duplicate detection.
        // "Sun" and "sun" count as the same light.
        Dictionary<string, Light> lights = new(StringComparer.OrdinalIgnoreCase);

        foreach (LightData schema in lightSchemas)
        {
            // Lights with a null, empty or whitespace name are dropped without a log entry.
            if (string.IsNullOrWhiteSpace(schema.Name))
            {
                continue;
            }

            // The first light with a given name is kept, and later ones are logged as errors and
            // skipped.
            if (lights.ContainsKey(schema.Name))
            {
                GorgonApplication.Log.Print($"ERROR: Another light with the name '{schema.Name}' already exists for this map. Skipping...",
                                            LoggingLevel.Simple);
                continue;
            }
            lights[schema.Name] = new Light(schema);
        }

        // The result comes from the dictionary's values, so its order follows the dictionary's
        // enumeration rather than being re-sorted.
        return lights.Values.ToArray();
    }
    #endregion

    #region Cameras
    /// <summary>
    /// Function to set up the cameras.
    /// </summary>
    /// <param name="cameraSchemas">The list of camera schemas from the map file to load.</param>
    /// <param name="renderQueues">The list of available render queues.</param>
    /// <returns>A list of the loaded cameras.</returns>
    private static IReadOnlyList<Camera> GetCameras(IReadOnlyList<CameraData> cameraSchemas,
                                                    IReadOnlyList<RenderQueue> renderQueues)
    {            
        // An empty camera list returns the shared empty array. With no cameras, LoadAsync leaves
        // the main camera unset unless the map data names one.
        if (cameraSchemas.Count == 0)
        {
            return Array.Empty<Camera>();
        }            

        List<Camera> result = new();

        for (int i = 0; i < cameraSchemas.Count; ++i)
        {
            CameraData schema = cameraSchemas[i];

            GorgonApplication.Log.Print($"Loading camera '{schema.Name}'...", LoggingLevel.Verbose);
                    
            // Duplicate names are detected case-insensitively against cameras already accepted,
            // and the later camera is skipped.
            if (result.Any(item => string.Equals(item.Name, schema.Name, StringComparison.OrdinalIgnoreCase)))
            {
                GorgonApplication.Log.Print($"ERROR: Another camera with the name '{schema.Name}' already exists for this map. Skipping...",
                                            LoggingLevel.Simple);
                continue;
            }
                    
            // A camera that lists no queues receives every available queue. Otherwise it receives
            // only the queues whose names match, ignoring case, in the order of the available
            // list. For example, Queues of ["hud"] against "Main" and "UI" gives none.
            IEnumerable<RenderQueue> queues = schema.Queues.Length == 0 ? renderQueues : renderQueues.Where(item => schema.Queues.Any(item1 => string.Equals(item1, item.Name, StringComparison.OrdinalIgnoreCase)));
            
            var camera = new Camera(schema)
            {
                RenderQueues = queues.ToArray()
            };

            // A camera that ends up with no queues is still added, with only a warning logged.
            if (camera.RenderQueues.Count == 0)
            {
                GorgonApplication.Log.Print($"WARNING: The camera '{camera.Name}' has render queues that do not exist.",
                                            LoggingLevel.Simple);
            }
                    
            result.Add(camera);
        }

        return result;
    }
    #endregion

    /// <summary>
    /// Function to load the shader resources.
    /// </summary>
    /// <param name="dependencies">The list of dependency files.</param>
    /// <param name="shaderCache">The shader cache to load into.</param>
    private void LoadShaderResources(IReadOnlyDictionary<string, IReadOnlyList<string>> dependencies,
                                     IShaderEffectCache shaderCache)
    {
        // A missing or empty shader group loads nothing and raises no events.
        if ((!dependencies.TryGetValue(ShadersGroup, out IReadOnlyList<string> files))
            || (files.Count == 0))
        {
            return;
        }

        GorgonApplication.Log.Print("Caching map shaders...", LoggingLevel.Simple);

        foreach (string file in files)
        {
            GorgonApplication.Log.Print($"Loading shader '{file}'...", LoggingLevel.Verbose);
            // Each shader file is read as ShaderData and turned into an effect by the shader
            // cache. The effect records its source path.
            PewPewEffectCore effect = shaderCache.GetEffect<PewPewEffectCore>(_fileSystem.GetMapData<ShaderData>(file));

            effect.FilePath = file;

            // FileOpened is raised once per shader file, right after that shader is cached, with
            // the shared args object pointing at it.
            _fileOpenedArgs.Path = file;
            FileOpened?.Invoke(this, _fileOpenedArgs);
        }
    }

    /// <summary>
    /// Function to load the sprite resources.
    /// </summary>
    /// <param name="files">The list of dependency files.</param>
    /// <param name="spriteCache">The sprite cache to load into.</param>
    /// <param name="loader">The content loader.</param>
    /// <returns>A task for asynchronous operation.</returns>
    private async Task<IReadOnlyList<GorgonSprite>> LoadSpriteResourcesAsync(IReadOnlyDictionary<string, IReadOnlyList<string>> files,
                                                                              ISpriteCache spriteCache,
                                                                              IGorgonContentLoader loader)
    {
        // Collects sprite file paths from every dependency group reachable from the map. The
        // lambda passed to Traverse gives, for each group, the dependency entries of every file in
        // it. Only entries keyed "Sprite", ignoring case, are kept. The set's default comparer is
        // case-sensitive, so paths that differ only by case count as different files.
        var spriteFiles = new HashSet<string>();

        GorgonApplication.Log.Print("Caching map sprite resources...", LoggingLevel.Simple);

        // Load sprite resources.
        foreach (KeyValuePair<string, IReadOnlyList<string>> item in files.Traverse(item => item.Value.SelectMany(item2 => _fileSystem.GetDependencies(item2, loader)))
                                                                          .Where(item => string.Equals(item.Key, "Sprite", StringComparison.OrdinalIgnoreCase)))
        {
            IReadOnlyList<string> fileList = item.Value;
            for (int i = 0; i < fileList.Count; ++i)
            {
                // Adds the path only if it is not already in the set, so a sprite shared by
                // several templates is loaded once.
                if (!spriteFiles.Contains(fileList[i]))
                {
                    spriteFiles.Add(fileList[i]);
                }
            }
        }

        // With no sprite files the method logs a warning and returns an empty array, and no events
        // are raised.
        if (spriteFiles.Count == 0)
        {
            GorgonApplication.Log.Print("WARNING: No sprite files found for the map.", LoggingLevel.Intermediate);
            return Array.Empty<GorgonSprite>();
        }

        // All sprite loads are started together, and the task array keeps them in the order the
        // set enumerates.
        Task<GorgonSprite>[] tasks = spriteFiles.Select(item => spriteCache.GetSpriteAsync(item)).ToArray();

        // If any load fails, WhenAll rethrows and the method exits before any FileOpened event.
        await Task.WhenAll(tasks);

        // Events are raised only after every sprite has loaded, one per distinct path.
        foreach (string spriteFile in spriteFiles)
        {
            _fileOpenedArgs.Path = spriteFile;
            FileOpened?.Invoke(this, _fileOpenedArgs);
        }

        // Every task has finished here, so reading Result does not block. The sprites are returned
        // so LoadAsync can hand them back to the cache later.
        return tasks.Select(item => item.Result).ToArray();
    }

    /// <summary>
    /// Function to load the animation resources.
    /// </summary>
    /// <param name="files">The list of dependency files.</param>
    /// <param name="animationCache">The animation cache to load into.</param>
    /// <param name="loader">The content loader.</param>
    /// <returns>A task for asynchronous operation.</returns>
    private async Task LoadAnimationResourcesAsync(IReadOnlyDictionary<string, IReadOnlyList<string>> files,
                                                   IAnimationCache animationCache,
                                                   IGorgonContentLoader loader)
    {
        // Follows the same dependency walk as the sprite pass, but keeps entries keyed
        // "Animation". The results are left in the animation cache instead of being returned.
        var animationFiles = new HashSet<string>();
                    
        GorgonApplication.Log.Print("Caching map animation resources...", LoggingLevel.Simple);
                    
        foreach (KeyValuePair<string, IReadOnlyList<string>> item in files.Traverse(item => item.Value.SelectMany(item2 => _fileSystem.GetDependencies(item2, loader)))
                                                                          .Where(item => string.Equals(item.Key, "Animation", StringComparison.OrdinalIgnoreCase)))
        {
            IReadOnlyList<string> fileList = item.Value;
            for (int i = 0; i < fileList.Count; ++i)
            {
                string file = fileList[i];
                if (!animationFiles.Contains(file))
                {
                    animationFiles.Add(file);
                }
            }
        }

        // Having no animations is normal, so this is logged at verbose level only and the method
        // returns without events.
        if (animationFiles.Count == 0)
        {
            GorgonApplication.Log.Print("No animation files found for the map.", LoggingLevel.Verbose);
            return;
        }

        // All animation loads run concurrently, and a failure in any of them stops the method
        // before its events.
        await Task.WhenAll(animationFiles.Select(item => animationCache.GetAnimationAsync(item)).ToArray());

        // One FileOpened per distinct animation path, raised after all of them have loaded.
        foreach (string animFile in animationFiles)
        {
            _fileOpenedArgs.Path = animFile;
            FileOpened?.Invoke(this, _fileOpenedArgs);
        }
    }

    /// <summary>
    /// Function to load the texture resources.
    /// </summary>
    /// <param name="files">The list of dependency files.</param>
    /// <param name="loader">The content loader.</param>
    /// <returns>A task for asynchronous operation.</returns>
    private async Task<IReadOnlyList<GorgonTexture2D>> LoadTextureResourcesAsync(IReadOnlyDictionary<string, IReadOnlyList<string>> files, IGorgonContentLoader loader)
    {
        // Gathers every reachable dependency entry keyed "Image" into a set of distinct texture
        // paths, using the same walk as the sprite pass.
        var textureFiles = new HashSet<string>();

        GorgonApplication.Log.Print("Caching map texture resources...", LoggingLevel.Simple);
                    
        // Track background resources.
        foreach (KeyValuePair<string, IReadOnlyList<string>> item in files.Traverse((item => item.Value.SelectMany(item2 => _fileSystem.GetDependencies(item2, loader)))).Where(item => string.Equals(item.Key, "Image", StringComparison.OrdinalIgnoreCase)))
        {
            for (int i = 0; i < item.Value.Count; ++i)
            {
                if (!textureFiles.Contains(item.Value[i]))
                {
                    textureFiles.Add(item.Value[i]);
                }
            }
        }

        if (textureFiles.Count == 0)
        {
            GorgonApplication.Log.Print("WARNING: No texture files found for the map.", LoggingLevel.Intermediate);
            return Array.Empty<GorgonTexture2D>();
        }
                    
        // Every texture load is started at once through the content loader. That loader was
        // created over the texture cache LoadAsync owns.
        var tasks = textureFiles.Select(item => loader.LoadTextureAsync(item, true)).ToArray();

        await Task.WhenAll(tasks);

        foreach (string texFile in textureFiles)
        {
            _fileOpenedArgs.Path = texFile;
            FileOpened?.Invoke(this, _fileOpenedArgs);
        }

        // The loaded textures are returned so LoadAsync can return them to that cache after the
        // entities are built.
        return tasks.Select(item => item.Result).ToArray();
    }

    /// <summary>
    /// Function to load the map data asynchronously.
    /// </summary>
    /// <param name="path">The path to the map file.</param>
    /// <returns>The map and its resources.</returns>
    public async Task<(Map Map, IMapResources Resources)> LoadAsync(string path)
    {
        // Exchange sets the flag to 1 and returns its old value. A non-zero result means another
        // load on this provider is still running, so this call throws without entering the try
        // block and leaves the flag to its owner.
        if (Interlocked.Exchange(ref _isLoading, 1) != 0)
        {
            throw new GorgonException(GorgonResult.CannotRead, $"The map '{path}' could not be loaded because a previous call to the loader has not finished yet.");
        }

        try
        {
            GorgonApplication.Log.Print($"Loading map '{path}'...", LoggingLevel.Simple);

            // A missing map file throws before any cache or loader is created.
            if (!_fileSystem.FileExists(path))
            {
                throw new FileNotFoundException($"The map '{path}' was not found.");
            }

            // A new texture cache is made for each load and shared by the content loader and the
            // cleanup step below.
            var textureCache = new GorgonTextureCache<GorgonTexture2D>(_renderer.Graphics);
                        
            IGorgonContentLoader loader = _fileSystem.CreateContentLoader(_renderer, textureCache);
            // The dependency map is keyed by group name, such as PlanetData or Shaders, and each
            // key holds that group's file paths. Every later step reads it.
            IReadOnlyDictionary<string, IReadOnlyList<string>> dependencies = _fileSystem.GetDependencies(path, loader);            

            // The map document is parsed on a worker thread. The returned MapData supplies the
            // render queues, entity instances and camera settings used below.
            MapData data = await Task.Run(() => _fileSystem.GetMapData<MapData>(path));

            // Our pre-loaded data.
            IMapResources resources = new MapResources(_renderer, loader);
            var map = new Map(data);

            // Load texture and shader resources.
            IReadOnlyList<GorgonTexture2D> textures = await LoadTextureResourcesAsync(dependencies, loader);
            // Shaders load synchronously between the texture and sprite passes. All resource
            // passes run one after another and finish before any entity is built.
            LoadShaderResources(dependencies, resources.ShaderCache);

            IReadOnlyList<GorgonSprite> spriteResources = await LoadSpriteResourcesAsync(dependencies, resources.SpriteCache, loader);
            await LoadAnimationResourcesAsync(dependencies, resources.AnimationCache, loader);

            // Cameras and layers are matched against the render queues created from the map data.
            IReadOnlyList<Camera> cameras = GetCameras(data.Cameras, map.RenderQueues);
            IReadOnlyList<Light> lights = GetLights(data.Lights);
            IReadOnlyList<MapLayer> layers = GetLayers(data.Layers, map.RenderQueues, resources);
                    
            // These five tasks are all started before any is awaited, so planet, star, ship,
            // sprite and GUI construction run concurrently.
            Task<IReadOnlyList<(Planet Entity, string Template)>> planets = GetPlanetsAsync(dependencies, resources, data.PlanetEntityInstances);
            Task<IReadOnlyList<(Star Entity, string Template)>> stars = GetSpritesAsync<Star, StarData>(StarsGroup, dependencies, resources, data.StarEntityInstances);
            Task<IReadOnlyList<(Ship Entity, string Template)>> ships = GetShipsAsync(dependencies, resources, data.ShipEntityInstances);
            Task<IReadOnlyList<(SpriteEntity Entity, string Template)>> sprites = GetSpritesAsync<SpriteEntity, SpriteEntityData>(SpriteGroup, dependencies, resources, data.SpriteEntityInstances);
            Task<IReadOnlyList<(GuiItem Entity, string Template)>> guiItems = GetGuiItemsAsync(dependencies, data.GuiEntityInstances);

            // Waits for all entity groups. A fault in any of them propagates out of LoadAsync
            // through the finally block.
            await Task.WhenAll(planets, stars, ships, sprites, guiItems);

            // Cleanup.
            foreach (GorgonTexture2D texture in textures)
            {
                // The preloaded textures and sprites stay held until every entity task has
                // finished. Only then are they passed back to their caches.
                textureCache.ReturnTexture(texture);
            }

            foreach (GorgonSprite sprite in spriteResources)
            {
                resources.SpriteCache.Return(sprite);
            }

            // These are lazy projections over the finished result lists. They can be enumerated
            // several times and give the same entity objects each time.
            IEnumerable<Planet> planetList = planets.Result.Select(item => item.Entity);
            IEnumerable<Star> starList = stars.Result.Select(item => item.Entity);
            IEnumerable<SpriteEntity> spriteList = sprites.Result.Select(item => item.Entity);
            IEnumerable<Ship> shipList = ships.Result.Select(item => item.Entity);
            IEnumerable<GuiItem> guiItemList = guiItems.Result.Select(item => item.Entity);

            // Update dependencies.
            foreach (string resource in planets.Result.Select(item => item.Template)
                                               .Concat(stars.Result.Select(item => item.Template))
                                               .Concat(sprites.Result.Select(item => item.Template))
                                               .Concat(ships.Result.Select(item => item.Template))
                                               .Concat(guiItems.Result.Select(item => item.Template)))
            {
                // Raises FileOpened once per built entity, with its template path. A template used
                // by three instances is reported three times.
                _fileOpenedArgs.Path = resource;
                FileOpened?.Invoke(this, _fileOpenedArgs);
            }

            // Entities go into the map's collections in the order each loader produced them.
            map.Cameras.AddRange(cameras);
            map.Lights.AddRange(lights);
            map.Layers.AddRange(layers);
            map.Planets.AddRange(planetList);
            map.Stars.AddRange(starList);
            map.Ships.AddRange(shipList);
            map.Sprites.AddRange(spriteList);
            map.GuiItems.AddRange(guiItemList);

            // A lazy sequence over every built entity, cameras and lights included. It is read
            // once by the compiler and again to gather code modules.
            var allEntities = cameras.Cast<Entity>()
                                     .Concat(lights)
                                     .Concat(layers)
                                     .Concat(planetList)
                                     .Concat(starList)
                                     .Concat(shipList)
                                     .Concat(spriteList)
                                     .Concat(guiItemList);

            // A named main camera is looked up case-insensitively, and an unmatched name leaves
            // MainCamera null. With no name, the last camera listed is used. For example, cameras
            // "A" and "B" give "B".
            if (!string.IsNullOrWhiteSpace(data.MainCamera))
            {
                map.MainCamera = cameras.FirstOrDefault(item => string.Equals(item.Name, data.MainCamera, StringComparison.OrdinalIgnoreCase));
            }
            else if (cameras.Count > 0)
            {
                map.MainCamera = cameras[^1];
            }

            // Compilation runs after all entities are in the map.
            await CodeBehindCompiler.CompileAsync(allEntities);

            // Code modules are gathered from every entity only after compilation has finished, and
            // appended to the map.
            map.CodeModules.AddRange(allEntities.SelectMany(item => item.Code));
            return (map, resources);
        }
        finally
        {
            // Clearing the flag in finally lets a later LoadAsync run even after this one threw.
            Interlocked.Exchange(ref _isLoading, 0);
        }
    }

    /// <summary>
    /// Function to save a map file.
    /// </summary>
    /// <param name="path">The path for the file.</param>
    /// <param name="data">The data to save into the file.</param>
    public void Save(string path, MapData data)
    {
        // Save writes MapData to the stream the file system returns for the path.
        var serializer = new JsonSerializer();
        using Stream jsonStream = _fileSystem.GetWriteStream(path);
        using var streamWriter = new StreamWriter(jsonStream);
        using var jsonWriter = new JsonTextWriter(streamWriter);

        // The file system's JSON converters are added before serializing, so types that need
        // custom handling are written the way the loader expects to read them.
        for (int i = 0; i < _fileSystem.JsonConverters.Count; ++i)
        {
            serializer.Converters.Add(_fileSystem.JsonConverters[i]);
        }                        
        
        // The using declarations dispose the JSON writer, the stream writer and the stream in
        // reverse order when the method returns, which flushes the serialized output.
        serializer.Serialize(jsonWriter, data);
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="MapProvider"/> class.
    /// </summary>
    /// <param name="renderer">The renderer used to create textures.</param>
    /// <param name="fileSystem">The file system.</param>
    public MapProvider(Gorgon2D renderer, IMapLoader fileSystem)
    {
        // Both dependencies are stored unchecked. The renderer supplies the graphics device for
        // each load's texture cache and content loader.
        _renderer = renderer;
        _fileSystem = fileSystem;
    }
    #endregion
}
