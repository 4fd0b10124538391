using Gorgon.Renderers;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Entities;

/// <summary>
/// A specialized entity that provides support for entity templates.
/// </summary>
/// <typeparam name="T">The template data type.</typeparam>
public abstract class TemplatedEntity<T>
    : Entity
    where T : EntityData
{
    #region Properties
    /// <summary>
    /// The template data that this entity was created from.
    /// </summary>
    internal T TemplateData
    {
        get;
        private set;
    }
    #endregion
    
    #region Methods
    /// <summary>
    /// Function to update this entity from a new template.
    /// </summary>
    /// <param name="newData">The new template data.</param>
    public void UpdateFromTemplate(T newData)
    {
        // Common entity state is applied before OnUpdateFromTemplate, so subclasses see the new
        // transform, for example Ship copies Transform.Position into Status.
        IsEnabled = newData.IsEnabled;
        IsVisible = newData.IsVisible;
        Transform.UpdateFromTemplate(newData.Transform);

        ReadData(newData.Data);

        // Add any specialized components to our entity.
        if (newData.Collider is null)
        {
            Collider = null;
        }
        else if (Collider is null)
        {
            Collider = new CollisionComponent(this, new(newData.Collider));
        }
        else
        {
            Collider.UpdateFromTemplate(newData.Collider);
        }

        OnUpdateFromTemplate(newData);

        // Code behind processing. We will use the compiler to create code behind scripts for our entity.
        RwCode.Clear();
        RwCodeRegistry.Clear();
        
        for (int i = 0; i < newData.Code.Length; ++i)
        {
            var script = new CodeBehindData(newData.Code[i]);
            // The registry keeps the raw template entries, one for each compiled component and in
            // the same order.
            RwCodeRegistry.Add(newData.Code[i]);
            RwCode.Add(CodeBehindCompiler.Compile(this, script));
        }
    }

    /// <summary>
    /// When overridden, allows for updating the entity from a template data object.
    /// </summary>
    /// <param name="newData">The new template data to apply.</param>
    protected abstract void OnUpdateFromTemplate(T newData);

    #endregion

    #region Constructor/Finalizer
    /// <summary>
    /// Initializes a new instance of the <see cref="TemplatedEntity{T}"/> class.
    /// </summary>
    /// <param name="name">The name of the entity.</param>
    /// <param name="entityData">The data that was used to create the entity.</param>
    protected TemplatedEntity(string name, T entityData)
        : base(name, entityData)
    {
        // Only set here in the constructor. UpdateFromTemplate does not replace it.
        TemplateData = entityData;
    }
    #endregion
}
