using Gorgon.Core;
using Gorgon.Renderers;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Entities;

///<summary>An abstract representation of an entity.</summary>
///<remarks>Entities are composed of several components. An entity can be rendered via transformations, which applies the entity-level transformation to a 2D renderer's view matrix.</remarks>
public abstract class Entity
    : IGorgonNamedObject
{
    #region Variables.
    // The serializable data.
    private readonly EntityData _data;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the name of this entity.
    /// </summary>
    public string Name
    { get; set; }

    /// <summary>
    /// Property to return an indicator that this entity is enabled or not.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This determines whether or not the entity should be updated in its render loop. If the entity is disabled, then it will not receive updates until it is turned back on.
    /// </para>
    /// <para>
    /// If an entity is disabled, then all child entities will also be considered disabled.
    /// </para>
    /// </remarks>
    public bool IsEnabled
    {
        // A disabled parent masks this entity's own flag, so reading false here does not mean the
        // stored value is false; the walk goes up the parent chain one level per call.
        get => Transform.Parent is not null && !Transform.Parent.Entity.IsEnabled ? false : _data.IsEnabled;
        set
        {
            // Setting the same value again is a no-op, so scripts are only notified on a real
            // change of the stored flag, not of the inherited state.
            if (value == _data.IsEnabled)
            {
                return;
            }

            _data.IsEnabled = value;
            // The notification carries the entity's own new flag, even when a disabled parent
            // still keeps the effective state false.
            OnEnabledChanged(value);
        }
    }

    /// <summary>
    /// Property to return an indicator that this entity is visible or not.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This determines whether or not the entity should be sent to rendered. If the entity is hidden, then it will not be updated or render, but can still receive updates. This is meant to be 
    /// used in cases where an entity may want to just turn off rendering, but should still receive updates. For example, a radar entity may want to keep some data up to date, but not be rendered 
    /// on screen.
    /// </para>
    /// <para>
    /// If an entity is hidden, then all child entities will also be considered hidden.
    /// </para>
    /// </remarks>
    public bool IsVisible
    {
        // A hidden parent masks this entity's own flag, the same way IsEnabled inherits from the
        // parent chain.
        get => Transform.Parent is not null && !Transform.Parent.Entity.IsVisible ? false : _data.IsVisible;
        set
        {
            // Repeated assignment of the current value is ignored so OnVisibleChanged fires only
            // on a real change.
            if (_data.IsVisible == value)
            {
                return;
            }

            _data.IsVisible = value;
            OnVisibleChanged(value);
        }
    }

    /// <summary>Property to return the name of the template this entity was built from.</summary>
    public string TemplateName => _data.TemplateName ?? string.Empty;

    /// <summary>Property to return the transform component for this entity.</summary>
    public Components.TransformComponent Transform
    {
        get;
    }

    /// <summary>Property to return the code components for this entity.</summary>
    public IReadOnlyList<CodeBehindComponent> Code
    {
        get => RwCode;
        internal set
        {
            // Assigning null leaves the list empty rather than storing null, so Code is never
            // null.
            RwCode.Clear();
            
            if (value is null)
            {
                return;
            }

            RwCode.AddRange(value);
        }
    }

    /// <summary>
    /// Property to return the list of scripts this entity is using.
    /// </summary>
    /// <remarks>This is the set of scripts the <see cref="CodeBehindComponent"/> was created from. This can be null if there are no scripts.</remarks>
    public IReadOnlyList<CodeBehindData> CodeRegistry
    {
        get => RwCodeRegistry;
        set
        {
            // Replacing the registry also drops the compiled code, because those components were
            // built from the old registry entries.
            RwCode.Clear();
            RwCodeRegistry.Clear();
            if (value is null)
            {
                return;
            }

            RwCodeRegistry.AddRange(value);
        }
    }

    /// <summary>Property to return the collision information for this entity.</summary>
    public Components.CollisionComponent? Collider
    {
        get; set;
    }

    /// <summary>
    /// Property to return any custom data that is associated with this entity.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This data is used to provide data for an entity that can be altered by either a map or template. For example, template data could change the amount of hitpoints an enemy has, and that can 
    /// be retrieved at startup time via this property.
    /// </para>
    /// </remarks>
    public List<(string Type, object Value)> Data
    {
        get;
    } = [];
    #endregion

    #region Properties.
    // The list of R/W code objects.
    protected List<CodeBehindComponent> RwCode
    {
        get;
    } = [];

    // The list of R/W code registry objects.
    protected List<CodeBehindData> RwCodeRegistry
    {
        get;
    } = [];
    #endregion

    #region Methods.
    /// <summary>
    /// Function called when the entity has been disabled or enabled.
    /// </summary>
    /// <param name="state"><b>true</b> if the entity was enabled, <b>false</b> if the entity was disabled.</param>
    private protected virtual void OnEnabledChanged(bool state)
    {
        // Only code components that are themselves enabled receive the notification; disabled ones
        // miss the change entirely.
        for (int i = 0; i < Code.Count; i++)
        {
            CodeBehindComponent component = Code[i];

            if (!component.IsEnabled)
            {
                continue;
            }

            component.OnEnable(state);
        }
    }

    /// <summary>
    /// Function called when the visible state of an entity has changed.
    /// </summary>
    /// <param name="state"><b>true</b> if the entity was made visible, <b>false</b> if the entity was made invisible.</param>
    private protected virtual void OnVisibleChanged(bool state)
    {
        // As with enabling, disabled code components are skipped and are not told about visibility
        // changes.
        for (int i = 0; i < Code.Count; i++)
        {
            CodeBehindComponent component = Code[i];

            if (!component.IsEnabled)
            {
                continue;
            }

            component.OnVisible(state);
        }
    }

    /// <summary>
    /// Function to respond when the entity data needs to be synchronized.
    /// </summary>
    protected void OnGetData()
    {
        // Copies the registry into a new array so the serialized data does not share the live
        // list.
        _data.Code = [.. RwCodeRegistry];
    }

    /// <summary>
    /// Function to apply the transformation to the render renderer.
    /// </summary>
    /// <param name="renderer">The renderer to alter.</param>
    /// <param name="camera">The camera used to project the renderer's transformations.</param>
    protected abstract void OnApplyTransform(Gorgon.Renderers.Gorgon2D renderer, Camera camera);

    /// <summary>
    /// Function to configure the enhanced data.
    /// </summary>
    /// <param name="data">The type names and values to apply.</param>
    /// <remarks>
    /// This is used to apply data from a map to a template-based entity for initialization.
    /// </remarks>
    protected void ReadData ((string Type, object Value)[] data)
    {
        // Existing values are discarded first, so calling this twice replaces the data rather than
        // appending to it.
        Data.Clear();

        for (int i = 0; i < data.Length; ++i)
        {
            // Type names match without regard to case, so "Int32" and "int32" both give int; any
            // unknown name falls back to string.
            Type type = data[i].Type.ToLowerInvariant() switch
            {
                "bool" => typeof(bool),
                "byte" => typeof(byte),
                "int16" => typeof(short),
                "int32" => typeof(int),
                "int64" => typeof(long),
                "single" => typeof(float),
                "double" => typeof(double),
                "decimal" => typeof(decimal),
                _ => typeof(string),
            };

            // Throws if the value cannot be converted to the named type, for example "abc" with
            // type "int32"; the original, non-lowercased type name is kept alongside the converted
            // value.
            object? value = Convert.ChangeType(data[i].Value, type);
            Data.Add((data[i].Type, value));
        }
    }

    /// <summary>
    /// Function to return the code entries for this entity.
    /// </summary>
    /// <returns>The list of code data to initialize with.</returns>
    internal IReadOnlyList<CodeBehindData> GetCodeEntries()
    {
        return _data.Code;
    }

    /// <summary>
    /// Function to apply the transformation to the render renderer.
    /// </summary>
    /// <param name="renderer">The renderer to alter.</param>
    /// <param name="camera">The camera used to project the renderer's transformations.</param>
    internal void ApplyTransform(Gorgon2D renderer, Camera camera)
    {
        OnApplyTransform(renderer, camera);
    }

    /// <summary>
    /// Function to clone an entity.
    /// </summary>
    /// <param name="name">The name to give to the cloned entity.</param>
    /// <returns>The cloned entity.</returns>
    internal Entity Clone(string name)
    {
        // The subclass builds the clone from a copy of its data; the steps below then overwrite
        // the transform and state with this entity's live values.
        Entity entity = OnClone(name);

        // Synchronize the transformation.
        TransformComponent thisTx = Transform;
        TransformComponent otherTx = entity.Transform;
        otherTx.LocalPosition = thisTx.LocalPosition;
        otherTx.LocalAngle = thisTx.LocalAngle;
        otherTx.LocalParallax = thisTx.LocalParallax;
        otherTx.LocalScale = thisTx.LocalScale;
        otherTx.Anchor = thisTx.Anchor;
        // The clone starts detached, so the effective IsEnabled and IsVisible read here become its
        // own stored flags.
        otherTx.Parent = null;      // Clear the parent, we're going to assume the user will attach this to something.
        // These read the inherited values, so a child of a disabled parent is cloned as disabled
        // in its own right.
        entity.IsEnabled = IsEnabled;
        entity.IsVisible = IsVisible;

        // Once we synchronize the transformations, then we must regenerate the code.
        if (entity.CodeRegistry.Count == 0)
        {
            return entity;
        }

        // Compiled code cannot be shared with the source entity, so each script is recompiled
        // against the clone.
        entity.RwCode.Clear();

        for (int i = 0; i < entity.CodeRegistry.Count; ++i)
        {
            // Each registry entry is copied before compiling so the clone's script data is
            // separate from the entry it came from.
            var script = new CodeBehindData(entity.CodeRegistry[i]);
            entity.RwCode.Add(CodeBehindCompiler.Compile(entity, script));
        }
        
        return entity;
    }

    /// <summary>
    /// Function called by its parent to clone itself.
    /// </summary>
    /// <returns>The cloned entity.</returns>
    /// <remarks>
    /// Users must override this method to respond to clone requests.
    /// </remarks>
    protected abstract Entity OnClone(string name);

    /// <summary>
    /// Function to return the first code module of a type on this entity.
    /// </summary>
    /// <typeparam name="T">The type of module to retrieve.</typeparam>
    /// <returns>The code module instance, or NULL if it doesn't exist.</returns>
    public T? GetCode<T>()
        where T : CodeBehindComponent => Code.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Function to determine if the entity is a descendant of the current entity.
    /// </summary>
    /// <param name="descendant">The entity to evaluate.</param>
    /// <returns><b>true</b> if the entity is a descendant of this entity, or <b>false</b> if not.</returns>
    public bool IsAncestorOf(Entity descendant)
    {
        // Returns false for a null descendant or one with no parent; an entity is never its own
        // ancestor here.
        if (descendant?.Transform.Parent is null)
        {
            return false;
        }

        // See if the immediate parent is this entity.
        if (descendant.Transform.Parent == Transform)
        {
            return true;
        }

        // Walk the tree to see if any other parents are this entity.
        TransformComponent? current = descendant.Transform.Parent;
        // Walks up through every parent until the root; a cycle in the parent chain would never
        // end this loop.
        while (current is not null)
        {
            if (current == Transform)
            {
                return true;
            }

            current = current?.Parent;
        }

        return false;
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>Initializes a new instance of the <see cref="Entity"/> class.</summary>
    /// <param name="name">The name of the entity.</param>
    /// <param name="entityData">The data for the entity.</param>
    protected Entity(string name, EntityData entityData)
    {
        if (name is null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        // Whitespace-only names are rejected as well as empty ones, after the null check so each
        // case throws its own exception type.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentEmptyException(nameof(name));
        }

        if (entityData is null)
        {
            throw new ArgumentNullException(nameof(entityData));
        }

        Name = name;
        _data = entityData;
        // The registry is seeded from the data, but no code is compiled here.
        RwCodeRegistry.AddRange(_data.Code);

        Transform = new TransformComponent(this, entityData.Transform);

        if (entityData.Collider is not null)
        {
            Collider = new CollisionComponent(this, entityData.Collider);
        }

        // Apply any data from the map to the entity.
        ReadData(entityData.Data);
    }
    #endregion
}
