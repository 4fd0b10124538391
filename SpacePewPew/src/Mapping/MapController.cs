using System.Collections.Specialized;
using SpacePewPew.Components.Code;
using SpacePewPew.Effects;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;

namespace SpacePewPew.Mapping;

/// <summary>
/// Functionality for the map.
/// </summary>
public class MapController
    : IDisposable
{
    #region Variables.
    // Pools for our entities.
    private readonly EntityPool<Ship> _shipPool = new();
    private readonly EntityPool<Star> _starPool = new();
    private readonly EntityPool<SpriteEntity> _spritePool = new();
    private readonly EntityPool<Planet> _planetPool = new();
    // The texture cache for this file.
    private readonly GorgonTextureCache<GorgonTexture2D> _textureCache;
    // The shader cache for this file.
    private readonly ShaderEffectCache _shaderCache;
    // Flag to indicate that we're in the middle of a dispose operation.
    private bool _isDisposing;
    // Flag to indicate that the object was disposed.
    private bool _disposed;
    // Threading interlock for loading.
    private volatile int _loading;
    #endregion

    #region Properties.
    /// <summary>Property to return the map being processed by this controller.</summary>
    public Map Map
    {
        get;
    }
    /// <summary>Property to return the resource context associated with this map.</summary>
    public IMapResources Resources
    {
        get;
    }
    /// <summary>
    /// Property to return the floating origin controller.
    /// </summary>
    public FloatOrigin FloatingOrigin
    {
        get;
    }
    /// <summary>Property to return whether this object has been disposed.</summary>
    public bool IsDisposed => _disposed;
    #endregion

    #region Methods.
    /// <summary>
    /// Function to free all resources used by this instance.
    /// </summary>
    /// <param name="disposing"><b>true</b> if explicitly being disposed, <b>false</b> if not.</param>
    private void Dispose(bool disposing)
    {
        // A finalizer call (disposing is false) does nothing. _isDisposing stops a second call
        // made during shutdown from running this again.
        if ((!disposing) || (_disposed) || (_isDisposing))
        {
            return;
        }

        _isDisposing = true;

        // Shutdown all attached code behaviors and dispose of them as necessary.
        CallShutdown();
        // Remove entities from common lists.
        UnloadResources();
        // The map may outlive this controller, so its handlers are detached.
        Map.Cameras.CollectionChanged -= Cameras_CollectionChanged;
        Map.RenderQueues.CollectionChanged -= RenderQueues_CollectionChanged;
        // This is the same instance as Resources.TextureCache, so disposing it also disposes the
        // cache held by Resources.
        _textureCache.Dispose();
        _shaderCache.Dispose();

        _isDisposing = false;
        _disposed = true;
    }

    /// <summary>
    /// Function to link render queues with the cameras when the render queue list changes.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">The event parameters.</param>
    private void RenderQueues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // While a load is in progress (BeginLoad called, EndLoad not yet), queue changes are
        // ignored. SortMapData links every camera once loading is done.
        if (_loading != 0)
        {
            return;
        }

        RenderQueue queue = null;

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // Only the first item of the change is handled.
                queue = (RenderQueue)e.NewItems[0];

                if (queue is null)
                {
                    return;
                }

                // A camera with no queue names takes every queue. Otherwise it only takes the
                // queues it names.
                foreach (Camera camera in Map.Cameras.Where(item => (item.QueueNames.Count == 0) || (item.QueueNames.Contains(queue.Name))))
                {
                    // A new array is assigned rather than changing the existing one, so the
                    // RenderQueues setter runs for every change.
                    camera.RenderQueues = [.. camera.RenderQueues, queue];
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                queue = (RenderQueue)e.OldItems[0];

                if (queue is null)
                {
                    return;
                }

                foreach (Camera camera in Map.Cameras.Where(item => item.RenderQueues.Contains(queue)))
                {
                    camera.RenderQueues = [.. camera.RenderQueues.Where(item => item != queue)];
                }
                break;
            case NotifyCollectionChangedAction.Reset:
                foreach (Camera camera in Map.Cameras)
                {
                    camera.RenderQueues = [];
                }
                break;
        }
    }

    /// <summary>
    /// Function to link or unlink render queues when the camera list changes.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">The event parameters.</param>
    private void Cameras_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (_loading != 0)
        {
            return;
        }

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                Camera cam = (Camera)e.NewItems[0];

                if (cam is null)
                {
                    break;
                }

                RenderQueueUpdater.LinkCameraRenderQueues(cam, Map.RenderQueues);
                break;
            case NotifyCollectionChangedAction.Remove:
                cam = (Camera)e.OldItems[0];

                if (cam is null)
                {
                    break;
                }

                // Clears the main camera so it does not point at a camera that is no longer in the
                // map.
                if (cam == Map.MainCamera)
                {
                    Map.MainCamera = null;
                }

                cam.RenderQueues = [];

                break;
            case NotifyCollectionChangedAction.Reset:
                Map.MainCamera = null;
                break;
        }

        // The hierarchy is rebuilt for every camera change, even when the camera is null. The
        // rebuild can throw on duplicate names or circular parents.
        BuildTransformHierarchy();
    }

    /// <summary>
    /// Function to initialize the GUI queue with the last GUI item's canvas.
    /// </summary>
    private void InitializeGuiQueue()
    {
        if (Map.GuiItems.Count == 0)
        {
            return;
        }

        // The canvas of the last GUI item is used. An empty list leaves the queue's canvas as it
        // is.
        Map.GuiQueue.Canvas = Map.GuiItems[Map.GuiItems.Count - 1].Canvas;
    }

    /// <summary>
    /// Function to link the transform hierarchy and store the entities in the list.
    /// </summary>
    private void BuildTransformHierarchy()
    {
        // Layers are not in this list. They are not checked for duplicate names and cannot be
        // found as parents, but they are placed ahead of everything else in Map.Entities.
        IEnumerable<Entity> entities = [.. Map.Lights.Cast<Entity>(), .. Map.Cameras, .. Map.Planets, .. Map.Stars, .. Map.Ships, .. Map.Sprites, .. Map.GuiItems];

        // Names are compared ignoring case, so "Ship1" and "ship1" collide and the whole map is
        // rejected.
        foreach (IGrouping<string, Entity> group in entities.GroupBy(item => item.Name, StringComparer.OrdinalIgnoreCase))
        {
            if (group.Count() > 1)
            {
                throw new GorgonException(GorgonResult.CannotRead, $"The map cannot be loaded. There are multiple entities with the name '{group.Key}'.");
            }
        }

        // Build transform hierarchy.
        foreach (Entity entity in entities.Where(item => !string.IsNullOrWhiteSpace(item.Transform.ParentName)))
        {
            // The entity itself is skipped, so an entity that names itself as its parent only gets
            // the warning below and is never flagged as circular.
            Entity parentItem = entities.FirstOrDefault(item => item != entity && string.Equals(item.Name, entity.Transform.ParentName, StringComparison.OrdinalIgnoreCase));

            // A missing parent is only logged, and the entity's current parent is left as it is.
            if (parentItem is null)
            {
                GorgonApplication.Log.Print($"WARNING: Entity '{entity.Name}' references an entity named '{entity.Transform.ParentName}' as its parent, but the entity was not found.", Gorgon.Diagnostics.LoggingLevel.Intermediate);
                continue;
            }

            // Link our entities together, and check for circular references.
            entity.Transform.Parent = parentItem.Transform;

            while (parentItem is not null)
            {
                if (parentItem == entity)
                {
                    throw new GorgonException(GorgonResult.CannotRead, $"ERROR: Circular reference detected for entity '{parentItem.Name}'");
                }

                parentItem = parentItem.Transform.Parent?.Entity;
            }
        }

        // Both lists are rebuilt from scratch, so this method can be called again after any
        // change.
        Map.Entities.Clear();
        Map.Entities.AddRange(Map.Layers.Cast<Entity>().Concat(entities));
        Map.AabbColliders.Clear();
        Map.AabbColliders.AddRange(Map.Entities.OfType<IAabbEntity>().Where(item => item.Collider is not null));

        // Cleared before gathering so that a rebuild does not add the same component twice.
        Map.SpriteComponents.Clear();

        foreach (ISpriteContainer spriteContainer in Map.Entities.OfType<ISpriteContainer>())
        {
            spriteContainer.GatherSpriteComponents(Map.SpriteComponents);
        }
    }

    /// <summary>
    /// Function to check if an entity exists with the given name.
    /// </summary>
    /// <param name="newName">The name to check.</param>
    /// <exception cref="ArgumentException">Thrown when an entity with the given name exists.</exception>
    private void CheckDuplicateName(string newName)
    {
        // Unlike the load check, this scans Map.Entities, which includes layers. It also ignores
        // case and relies on Map.Entities being current.
        for (int i = 0; i < Map.Entities.Count; ++i)
        {
            if (string.Equals(Map.Entities[i].Name, newName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"An entity with the name '{newName}' already exists.", nameof(newName));
            }
        }
    }

    /// <summary>
    /// Function to add an entity to the common shared lists.
    /// </summary>
    /// <param name="entity">The entity to add.</param>
    private void AddToCommonLists(Entity entity)
    {
        Map.Entities.Add(entity);

        // Entities without a collider are kept out of AabbColliders, which matches the filter in
        // BuildTransformHierarchy.
        if (entity is IAabbEntity aabb && aabb.Collider is not null)
        {
            Map.AabbColliders.Add(aabb);
        }
    }

    /// <summary>
    /// Function to remove an entity from the common shared lists.
    /// </summary>
    /// <param name="entity">The entity to remove.</param>
    private void RemoveFromCommonLists(Entity entity)
    {
        if (entity is IAabbEntity aabb)
        {
            Map.AabbColliders.Remove(aabb);
        }

        Map.Entities.Remove(entity);
    }

    /// <summary>
    /// Function to call the shutdown routines on the behavior code.
    /// </summary>
    internal void CallShutdown()
    {
        foreach (CodeBehindComponent code in Map.CodeModules)
        {
            // Each module is shut down before it is disposed. CodeModules itself is not cleared
            // here.
            code.Shutdown();
            (code as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Function to finalize all the map data after it's been loaded.
    /// </summary>
    public void SortMapData()
    {
        // Link the transform hierarchy together and set up the entities collection.
        BuildTransformHierarchy();
        // Set up our GUI queue.
        InitializeGuiQueue();

        // Ensure all the cameras are setup to render their queues.
        for (int i = 0; i < Map.Cameras.Count; ++i)
        {
            // Needed because the camera and queue handlers were skipped while loading.
            RenderQueueUpdater.LinkCameraRenderQueues(Map.Cameras[i], Map.RenderQueues);
        }
    }

    /// <summary>
    /// Function to unload all the resources in the map resource cache, and clear out the map object.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This function will unload all the resources in the resource cache for the map.
    /// </para>
    /// </remarks>
    public void UnloadResources()
    {
        // Handlers are suppressed so that clearing Cameras does not trigger the Reset handling or
        // a hierarchy rebuild. Map.MainCamera and Map.RenderQueues are left untouched here.
        BeginLoad();

        try
        {
            _spritePool.Clear();
            _starPool.Clear();
            _shipPool.Clear();
            _planetPool.Clear();
            Map.Entities.Clear();
            Map.AabbColliders.Clear();
            Map.Cameras.Clear();
            Map.Lights.Clear();
            Map.Layers.Clear();
            Map.Sprites.Clear();
            Map.Stars.Clear();
            Map.Planets.Clear();
            Map.Ships.Clear();
            Map.GuiItems.Clear();
            Resources.AnimationCache.Clear();
            Resources.SpriteCache.Clear();
            Resources.ShaderCache.Clear();
            Resources.TextureCache.Clear();
        }
        finally
        {
            // In finally, so the handlers come back on even if a Clear call throws.
            EndLoad();
        }
    }

    /// <summary>
    /// Function to free all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Function to begin an operation that loads resources.
    /// </summary>
    public void BeginLoad()
    {
        // This is a flag, not a counter. If BeginLoad calls are nested, the first EndLoad turns
        // the collection change handlers back on.
        Interlocked.Exchange(ref _loading, 1);
    }

    /// <summary>
    /// Function to end an operation that loads resources.
    /// </summary>
    public void EndLoad()
    {
        Interlocked.Exchange(ref _loading, 0);
    }

    /// <summary>
    /// Function to delete an entity from the map.
    /// </summary>
    /// <typeparam name="T">The type of entity instance to delete.</typeparam>
    /// <param name="instance">The instance to delete from the map.</param>
    internal void DeleteEntityInstance<T>(T instance)
        where T : Entity
    {
        switch (instance)
        {
            // Lights have no pool, so they are only removed from the lists.
            case Light light:
                Map.Lights.Remove(light);
                break;
            case Star star:
                Map.Stars.Remove(star);
                Map.SpriteComponents.Remove(star.Sprite);
                _starPool.Return(star);
                break;
            case Planet planet:
                Map.Planets.Remove(planet);
                // The optional sprites may be null. The main sprite is always removed.
                if (planet.AtmosphereSprite is not null)
                {
                    Map.SpriteComponents.Remove(planet.AtmosphereSprite);
                }

                if (planet.PlanetaryRing is not null)
                {
                    Map.SpriteComponents.Remove(planet.PlanetaryRing);
                }

                if (planet.PlanetGlowMap is not null)
                {
                    Map.SpriteComponents.Remove(planet.PlanetGlowMap);
                }

                Map.SpriteComponents.Remove(planet.PlanetSprite);
                _planetPool.Return(planet);
                break;
            case Ship ship:
                Map.Ships.Remove(ship);
                if (ship.Shields is not null)
                {
                    Map.SpriteComponents.Remove(ship.Shields);
                }

                if (ship.LightsSprite is not null)
                {
                    Map.SpriteComponents.Remove(ship.LightsSprite);
                }

                if (ship.EngineSprite is not null)
                {
                    Map.SpriteComponents.Remove(ship.EngineSprite);
                }

                if (ship.DisplaceSprite is not null)
                {
                    Map.SpriteComponents.Remove(ship.DisplaceSprite);
                }

                Map.SpriteComponents.Remove(ship.ShipSprite);
                _shipPool.Return(ship);
                break;
            case SpriteEntity spriteEntity:
                // Remove from lists, and return to the pool.
                Map.Sprites.Remove(spriteEntity);
                Map.SpriteComponents.Remove(spriteEntity.Sprite);
                _spritePool.Return(spriteEntity);
                break;
        }

        // Shutdown code behaviors.
        for (int i = 0; i < instance.Code.Count; ++i)
        {
            CodeBehindComponent code = instance.Code[i];
            code.Shutdown();
            Map.CodeModules.Remove(code);
        }

        RemoveFromCommonLists(instance);
    }

    /// <summary>
    /// Function to create a clone of an entity in the map.
    /// </summary>
    /// <typeparam name="T">The type of entity to clone.</typeparam>
    /// <param name="original">The original entity to clone from.</param>
    /// <param name="newName">The name for the new entity.</param>
    /// <param name="newPosition">The position for the new entity.</param>
    /// <param name="angle">[Optional] The new angle for the entity.</param>
    /// <param name="engine">The game engine interface.</param>
    /// <param name="fontFactory">The font factory for initializing the code behaviors for the new entity.</param>
    /// <param name="input">The input interface for initializing the code behaviors.</param>
    /// <returns>The clone of the entity.</returns>
    internal T CreateEntityClone<T>(T original, string newName, System.Numerics.Vector3 newPosition, float? angle, IEngine engine, Gorgon.Graphics.Fonts.GorgonFontFactory fontFactory, Input input)
        where T : Entity
    {
        // Checked before anything is taken from a pool, so a duplicate name throws without
        // changing the map.
        CheckDuplicateName(newName);

        Entity result = null;

        switch (original)
        {
            case Light light:
                result = light.Clone(newName);
                Map.Lights.Add((Light)result);
                break;
            case Star star:
                Star newStar = _starPool.Get(star, newName);
                result = newStar;
                newStar.UpdateFromTemplate(star.TemplateData);

                Map.Stars.Add(newStar);
                break;
            case Planet planet:
                Planet newPlanet = _planetPool.Get(planet, newName);
                result = newPlanet;
                newPlanet.UpdateFromTemplate(planet.TemplateData);
                Map.Planets.Add(newPlanet);
                break;
            case Ship ship:
                Ship newShip = _shipPool.Get(ship, newName);
                result = newShip;
                newShip.UpdateFromTemplate(ship.TemplateData);
                Map.Ships.Add(newShip);
                break;
            case SpriteEntity spriteEntity:
                SpriteEntity newSprite = _spritePool.Get(spriteEntity, newName);
                result = newSprite;
                newSprite.UpdateFromTemplate(spriteEntity.TemplateData);
                Map.Sprites.Add(newSprite);
                break;
            default:
                // Any other entity type gives null and adds nothing to the map.
                return null;
        }

        // This matches the SpriteComponents removals in DeleteEntityInstance.
        if (result is ISpriteContainer container)
        {
            container.GatherSpriteComponents(Map.SpriteComponents);
        }

        // Apply the new position and angle.
        result.Transform.LocalPosition = newPosition;

        // With no angle given, the clone keeps the angle it was copied with.
        if (angle.HasValue)
        {
            result.Transform.LocalAngle = angle.Value;
        }

        // The clone is added to the shared lists before its code runs Initialize, so that code can
        // already find it in Map.Entities.
        AddToCommonLists(result);
        for (int i = 0; i < result.Code.Count; ++i)
        {
            Map.CodeModules.Add(result.Code[i]);

            result.Code[i].Initialize(engine, this, fontFactory, input);
        }

        return result as T;
    }
    #endregion

    #region Constructor.
    /// <summary>Initializes a new instance of the <see cref="MapController"/> class.</summary>
    /// <param name="renderer">The 2D renderer used to build the shader cache.</param>
    /// <param name="map">The map to control.</param>
    /// <param name="resources">The resources associated with the map.</param>
    public MapController(Gorgon.Renderers.Gorgon2D renderer, Map map, IMapResources resources)
    {
        Map = map;
        Resources = resources;
        _textureCache = resources.TextureCache;
        _shaderCache = new ShaderEffectCache(renderer, resources);
        FloatingOrigin = new FloatOrigin(map);
        // These handlers keep cameras and queues linked after loading. They are inactive between
        // BeginLoad and EndLoad.
        map.Cameras.CollectionChanged += Cameras_CollectionChanged;
        map.RenderQueues.CollectionChanged += RenderQueues_CollectionChanged;
    }
    #endregion
}
