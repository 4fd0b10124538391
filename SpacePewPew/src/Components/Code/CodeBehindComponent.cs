using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Gorgon.Graphics.Core;
using Gorgon.Graphics.Fonts;
using Gorgon.Renderers;
using Gorgon.UI;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Components.Code;

/// <summary>
/// A component used to house code function directly within a map
/// </summary>
public abstract class CodeBehindComponent
    : Component
{
    #region Variables.
    // The data used to construct the component.
    private readonly CodeBehindData _data;
    // The controller for the current map.
    private MapController _mapController;
    // Enabled flag.
    private bool _enabled = true;
    // Flag to indicate that this component needs to be initialized.
    private bool _needsInit = true;
    #endregion
    #region Constants.
    /// <summary>
    /// A maximum number of code modules that can exist in a map.
    /// </summary>
    public const int MaxCodeModuleCount = 1024 * 32;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the engine object.
    /// </summary>
    protected IEngine Engine
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the current map.
    /// </summary>
    protected Map CurrentMap => _mapController?.Map;

    /// <summary>
    /// Property to return the map asset resources for the current map.
    /// </summary>
    protected IMapResources Resources => _mapController?.Resources;

    /// <summary>
    /// Property to return the floating origin for the map.
    /// </summary>
    /// <remarks>
    /// May be NULL if no map is assigned.
    /// </remarks>
    protected FloatOrigin FloatingOrigin => _mapController?.FloatingOrigin;
    #endregion

    /// <summary>
    /// Property to return the input object.
    /// </summary>
    protected Input Input
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the font factory.
    /// </summary>
    protected GorgonFontFactory FontFactory
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the assembly name for the code.
    /// </summary>
    public string Assembly => _data.Assembly;

    /// <summary>
    /// Property to return the full type name of the code class for this component.
    /// </summary>
    public string CodeType => $"{_data.Assembly}.{_data.ClassName}";



    /// <summary>
    /// Property to set or return whether the scripted component is enabled or not.
    /// </summary>
    /// <remarks>
    /// Disabling a script will stop its render, update and collision methods from being called.<para>The component is only enabled when the entity that owns it is also enabled.</para>
    /// </remarks>
    public bool IsEnabled
    {
        // Reports false whenever the owning entity is disabled, even if this component's own flag
        // is set; the setter only stores the local flag, so re-enabling the entity restores the
        // previous local choice.
        get => Entity.IsEnabled && _enabled;
        set => _enabled = value;
    }
    #region Methods.

    /// <summary>
    /// A method called when the game is initialized.
    /// </summary>
    protected abstract void OnInitialize();

    /// <summary>
    /// A method called when the game is shut down.
    /// </summary>
    protected abstract void OnShutdown();

    /// <summary>
    /// A method called during the UI rendering phase.
    /// </summary>
    /// <param name="canvas">The GUI canvas control.</param>
    /// <param name="scene">The scene being rendered.</param>
    /// <param name="output">The render target output.</param>
    /// <param name="renderer">The renderer to use.</param>
    protected internal virtual void OnGuiRender(GuiCanvasComponent canvas, GorgonTexture2DView scene, GorgonRenderTarget2DView output, IGorgon2DFluent renderer)
    {
    }

    /// <summary>
    /// A method called when is Enabled changes.
    /// </summary>
    /// <param name="isEnabled"><b>true</b> if the scripted component is enabled, or <b>false</b> if not.</param>
    protected internal virtual void OnEnable(bool isEnabled)
    {
    }

    /// <summary>
    /// A method called when an entity becomes visible or hides.
    /// </summary>
    /// <param name="isVisible"><b>true</b> if the entity is visible, or <b>false</b> if not.</param>
    protected internal virtual void OnVisible(bool isVisible)
    {
    }

    /// <summary>
    /// A method called by a camera entity to render to a render target.
    /// </summary>
    /// <param name="camera">The camera entity that owns the scripted object.</param>
    /// <param name="cameraTarget">The camera's render target.</param>
    /// <param name="cameraDepthBuffer">The camera's render target depth buffer.</param>
    /// <param name="renderer">The active renderer for the current layer.</param>
    protected virtual void OnCameraRender(Camera camera, GorgonRenderTarget2DView cameraTarget, GorgonDepthStencil2DView cameraDepthBuffer, IGorgon2DFluent renderer)
    {
    }

    /// <summary>
    /// A method invoked to render the sprite associated with this scripted object.
    /// </summary>
    /// <param name="camera">The camera that is rendering the perspective.</param>
    /// <param name="queue">The queue name.</param>
    /// <param name="renderTarget">The render target being drawn to.</param>
    /// <param name="depthBuffer">The depth buffer for the render target.</param>
    /// <param name="renderer">The active renderer for the current layer.</param>
    protected virtual void OnSpriteRender(Camera camera, string queue, GorgonRenderTarget2DView renderTarget, GorgonDepthStencil2DView depthBuffer, IGorgon2DDrawingFluent renderer)
    {
    }

    /// <summary>
    /// A method called during physics processing to simulate events at a fixed step separate from the normal update/rendering frequency.
    /// </summary>
    /// <param name="timeStep">The physics simulation timestep.</param>
    protected virtual void OnFixedUpdate(float timeStep)
    {
    }

    /// <summary>
    /// A method called when the entity owner of this component has a collision with another entity.
    /// </summary>
    /// <param name="collider">The entity that collided with another entity.</param>
    /// <param name="collidee">The entity that the collider collided with.</param>
    /// <param name="minimumTranslationVector">The minimum translation vector for correcting the collision.</param>
    /// <remarks>
    /// Using the supplied minimum translation vector, the collider (first) entity can be corrected to ensure that there is no interpenetration between the collidee entity. This could
    /// be used for moving a player object away from a wall so that it doesn't fall into the wall.<para>You may throw away the collision to ignore it as well. In the above example,
    /// you may decide to simply throw away the collision while the player object is standing on a spring to make the player object jump into the wall and strike a bonus
    /// area.</para>
    /// </remarks>
    protected virtual void OnCollision(Entity collider, Entity collidee, Vector2 minimumTranslationVector)
    {
    }

    /// <summary>
    /// A method called when the entity update joins is ready to synchronize its variable frame data with its parent.
    /// </summary>
    /// <param name="frameDelta">The time taken between frames, in seconds.</param>
    protected virtual void OnFinalUpdate(float frameDelta)
    {
    }

    /// <summary>
    /// A method called when an entity is updated and its animation is played.
    /// </summary>
    /// <param name="frameDelta">The time taken between frames, in seconds.</param>
    protected virtual void OnVariableUpdate(float frameDelta)
    {
    }

    /// <summary>
    /// A method to retrieve the entity as a strongly typed entity.
    /// </summary>
    /// <typeparam name="T">The type of entity to return.</typeparam>
    /// <returns>The entity cast as type <typeparamref name="T"/>.</returns>
    protected T EntityAs<T>()
        where T : Entity => (T)Entity;

    /// <summary>
    /// A method to retrieve the entity as a strongly typed entity.
    /// </summary>
    /// <typeparam name="T">The type of entity to return.</typeparam>
    /// <param name="entity">The entity, cast as type <typeparamref name="T"/>, or NULL if the entity wasn't the correct type.</param>
    /// <returns><b>true</b> if the entity is of type <typeparamref name="T"/>, <b>false</b> if not.</returns>
    /// <remarks>
    /// Use this to gain access to the derived type of the entity without raising an exception if the entity is not a derived type.
    /// </remarks>
    protected bool TryEntityAs<T>(out T entity)
        where T : Entity
    {
        // A failed cast leaves the out value null and the method returns false instead of
        // throwing, unlike EntityAs, which throws an invalid cast exception on a type mismatch.
        entity = Entity as T;
        return entity is not null;
    }

    /// <summary>
    /// A method to return a code module on an entity.
    /// </summary>
    /// <typeparam name="T">The type of module to retrieve.</typeparam>
    /// <param name="entity">The entity that owns the code modules.</param>
    /// <returns>The code module instance, or NULL if it doesn't exist.</returns>
    /// <remarks>
    /// This returns only the first matching code module. To return all code modules of a specific base type, use <see
    /// cref="GetCodeInstances{T}(Entity)"/>.
    /// </remarks>
    protected static T GetCode<T>(Entity entity)
        where T : CodeBehindComponent
    {
        // The list is walked in order, so when several modules match T (including derived types),
        // the one registered first wins.
        for (int i = 0; i < entity.Code.Count; ++i)
        {
            if (entity.Code[i] is T component)
            {
                return component;
            }
        }

        // Reached both when the entity has no code modules and when none of them is assignable to
        // T.
        return null;
    }

    /// <summary>
    /// A method to return all the code modules that inherit from a specific base module type.
    /// </summary>
    /// <typeparam name="T">The type of module to retrieve.</typeparam>
    /// <param name="entity">The entity that owns the code modules.</param>
    /// <returns>A list of code modules that inherit from the <typeparamref name="T"/> type.</returns>
    protected static IEnumerable<T> GetCodeInstances<T>(Entity entity)
        where T : CodeBehindComponent => entity.Code.OfType<T>().Where(item => item is not null);

    /// <summary>
    /// A method to return all the code modules that inherit from a specific base module type.
    /// </summary>
    /// <typeparam name="T">The type of module to retrieve.</typeparam>
    /// <returns>A list of code modules that inherit from the <typeparamref name="T"/> type.</returns>
    protected IEnumerable<T> GetCodeInstances<T>()
        where T : CodeBehindComponent => GetCodeInstances<T>(Entity);

    /// <summary>
    /// A method to return a code module on an entity.
    /// </summary>
    /// <typeparam name="T">The type of module to retrieve.</typeparam>
    /// <returns>The code module instance, or NULL if it doesn't exist.</returns>
    /// <remarks>
    /// This returns only the first matching code module. To return all code modules of a specific base type, use <see
    /// cref="GetCodeInstances{T}()"/>.
    /// </remarks>
    protected T GetCode<T>()
        where T : CodeBehindComponent => GetCode<T>(Entity);

    /// <summary>
    /// A method to create an instance of an entity.
    /// </summary>
    /// <typeparam name="T">The type of entity to create.</typeparam>
    /// <param name="original">The entity to clone.</param>
    /// <param name="name">The name for the new entity.</param>
    /// <param name="position">Position of the entity in world space.</param>
    /// <param name="angle">[Optional] Angle of rotation, in degrees, for the entity.</param>
    /// <returns>The new instance of the entity.</returns>
    protected T CreateInstance<T>(T original, string name, Vector3 position, float? angle = null)
        where T : Entity => _mapController.CreateEntityClone(original, name, position, angle, Engine, FontFactory, Input);

    /// <summary>
    /// A method to delete an instance of an entity from the map.
    /// </summary>
    /// <param name="entity">The <paramref name="entity"/> instance to remove.</param>
    protected void DeleteInstance<T>(T entity)
        where T : Entity => _mapController.DeleteEntityInstance(entity);

    /// <summary>
    /// A method to return metadata about a script.
    /// </summary>
    /// <returns>The metadata associated with the script.</returns>
    internal CodeBehindData GetData() => _data;

    /// <summary>
    /// A method called by a camera entity to render to its render target.
    /// </summary>
    /// <param name="camera">The camera entity owner.</param>
    /// <param name="cameraTarget">The camera's render target.</param>
    /// <param name="cameraDepthBuffer">The camera's render target depth buffer.</param>
    /// <param name="renderer">The active renderer for the current layer.</param>
    internal void CameraRender(Camera camera, GorgonRenderTarget2DView cameraTarget, GorgonDepthStencil2DView cameraDepthBuffer, IGorgon2DFluent renderer)
    {
        // Skip code modules when not enabled, or not yet ready to operate.
        if ((!IsEnabled) || (_needsInit))
        {
            // Render, update and collision calls all check this same gate, so a module whose
            // initialization failed or that has been shut down receives no further callbacks.
            return;
        }

        OnCameraRender(camera, cameraTarget, cameraDepthBuffer, renderer);
    }

    /// <summary>
    /// A method to render the sprite render implementations.
    /// </summary>
    /// <param name="camera">The camera that is rendering the perspective.</param>
    /// <param name="queueName">The name of the render queue that we're rendering to.</param>
    /// <param name="renderTarget">Current render target.</param>
    /// <param name="depthBuffer">The depth buffer attached to the current render target.</param>
    /// <param name="renderer">The renderer for the current layer.</param>
    internal void SpriteRender(Camera camera, string queueName, GorgonRenderTarget2DView renderTarget, GorgonDepthStencil2DView depthBuffer, IGorgon2DDrawingFluent renderer)
    {
        // Skip code modules when not enabled, or not yet ready to operate.
        if ((!IsEnabled) || (_needsInit))
        {
            return;
        }

        OnSpriteRender(camera, queueName, renderTarget, depthBuffer, renderer);
    }

    /// <summary>
    /// A method called during physics processing to simulate events at a fixed step separate from the normal update/rendering frequency.
    /// </summary>
    /// <param name="timeStep">The physics simulation timestep.</param>
    internal void FixedUpdate(float timeStep)
    {
        // Skip code modules when not enabled, or not yet ready to operate.
        if ((!IsEnabled) || (_needsInit))
        {
            return;
        }

        OnFixedUpdate(timeStep);
    }

    /// <summary>
    /// A method called when the entity owner has a collision with another entity.
    /// </summary>
    /// <param name="collider">The entity that collided with another entity.</param>
    /// <param name="collidee">The entity that the collider collided with.</param>
    /// <param name="minimumTranslationVector">The minimum translation vector for correcting the collision.</param>
    /// <remarks>
    /// Using the supplied minimum translation vector, the collider (first) entity can be corrected to ensure that there is no interpenetration between the collidee entity. This could
    /// be used for moving a player object away from a wall so that it doesn't fall into the wall.<para>You may throw away the collision to ignore it as well. In the above example,
    /// you may decide to simply throw away the collision while the player object is standing on a spring to make the player object jump into the wall and strike a bonus
    /// area.</para>
    /// </remarks>
    /// <remarks>
    /// This event is only called when <see cref="IsEnabled"/> is TRUE on this script.
    /// </remarks>
    internal void Collision(Entity collider, Entity collidee, Vector2 minimumTranslationVector)
    {
        // Skip code modules when not enabled, or not yet ready to operate.
        if ((!IsEnabled) || (_needsInit))
        {
            return;
        }

        OnCollision(collider, collidee, minimumTranslationVector);
    }

    /// <summary>
    /// A method called when the entity update joins is ready to synchronize its variable frame data with its parent.
    /// </summary>
    /// <param name="frameDelta">The time taken between frames, in seconds.</param>
    internal void FinalUpdate(float frameDelta)
    {
        // Skip code modules when not enabled, or not yet ready to operate.
        if ((!IsEnabled) || (_needsInit))
        {
            return;
        }

        OnFinalUpdate(frameDelta);
    }

    /// <summary>
    /// A method called when an entity is updated and its animation is played.
    /// </summary>
    /// <param name="frameDelta">The time taken between frames, in seconds.</param>
    internal void VariableUpdate(float frameDelta)
    {
        // Skip code modules when not enabled, or not yet ready to operate.
        if ((!IsEnabled) || (_needsInit))
        {
            return;
        }

        OnVariableUpdate(frameDelta);
    }

    /// <summary>
    /// A method called when the game is initialized.
    /// </summary>
    internal void Initialize(IEngine engine, MapController current, GorgonFontFactory fontFactory, Input input)
    {
        // We may come in here several times. Don't initialize on every call.
        if (!_needsInit)
        {
            // Initialization runs only while _needsInit is set; repeat calls after a successful
            // pass are ignored, so the first engine, controller, input and font factory passed in
            // stay in place.
            return;
        }

        try
        {
            // These are assigned before OnInitialize so that derived code can use Engine,
            // CurrentMap, Resources, Input and FontFactory from inside its own initialization.
            Engine = engine;
            _mapController = current;
            Input = input;
            FontFactory = fontFactory;

            // Perform user initialization.
            OnInitialize();
            // Cleared only after OnInitialize returns; if it throws, the flag stays set, so a
            // later Initialize call will try again and the update and render gates stay closed
            // meanwhile.
            _needsInit = false;
        }
        catch (Exception ex)
        {
            GorgonApplication.Log.Print($"ERROR: There was an exception while initializing the component '{GetType().AssemblyQualifiedName}':",
                Gorgon.Diagnostics.LoggingLevel.Simple);
            GorgonApplication.Log.LogException(ex);
            // The map controller and font factory are left assigned on failure; only Input and
            // Engine are cleared here.
            Input = null;
            Engine = null;

            // The original exception is kept as the inner exception so the details logged above
            // are not lost to the caller.
            throw new OperationCanceledException("There was an error loading the map and initializing the engine.\nCheck the log for more detail.", ex);
        }
    }

    /// <summary>
    /// A method called when the game is shut down.
    /// </summary>
    internal void Shutdown()
    {
        try
        {
            // If we haven't been initialized, then there's nothing to clean up.
            if (_needsInit)
            {
                // A module that never finished initializing is not shut down, so OnShutdown only
                // ever runs after a successful OnInitialize.
                return;
            }

            OnShutdown();
            // Setting this again means a later Initialize call will run OnInitialize a second time
            // and reopen the callback gates.
            _needsInit = true;
        }
        catch (Exception ex)
        {
            GorgonApplication.Log.Print($"ERROR: There was an exception while shutting down the component '{GetType().AssemblyQualifiedName}':",
                Gorgon.Diagnostics.LoggingLevel.Simple);
            GorgonApplication.Log.LogException(ex);
            // If OnShutdown throws, _needsInit is still false, so the module counts as initialized
            // while Input and Engine have been cleared by the finally block.
            throw;
        }
        finally
        {
            // Runs on every path, including the early return for an uninitialized module and the
            // rethrow above.
            Input = null;
            Engine = null;
        }
    }

    /// <summary>Initializes a new instance of the <see cref="CodeBehindComponent"/> class.</summary>
    /// <param name="entity">The entity that owns this component.</param>
    /// <param name="data">The data used to construct the component.</param>
    protected CodeBehindComponent(Entity entity, CodeBehindData data)
        : base(entity)
    {
        _data = data;
    }
    #endregion
}
