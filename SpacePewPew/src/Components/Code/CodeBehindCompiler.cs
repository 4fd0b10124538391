using System.Reflection;
using Gorgon.Graphics.Fonts;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components.Code;

/// <summary>
/// Creates the code behind components named by <see cref="CodeBehindData"/> and starts them.
/// </summary>
/// <remarks>
/// The class is <see cref="CodeBehindComponent.CodeType"/> ("{Assembly}.{ClassName}"), found in the assembly named
/// <see cref="CodeBehindData.Assembly"/>. It needs a constructor that takes its entity and the data.
/// </remarks>
internal static class CodeBehindCompiler
{
    #region Methods.
    /// <summary>
    /// Function to create the code behind component for an entity.
    /// </summary>
    /// <param name="entity">The entity that owns the code.</param>
    /// <param name="data">The data naming the code class.</param>
    /// <returns>The new component.</returns>
    public static CodeBehindComponent Compile(Entity entity, CodeBehindData data)
    {
        // Load hands back the assembly when it is already loaded (the program itself, for instance).
        Type type = Assembly.Load(data.Assembly).GetType($"{data.Assembly}.{data.ClassName}", true);
        var result = (CodeBehindComponent)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, [entity, data], null);
        result.IsEnabled = data.IsEnabled;
        return result;
    }

    /// <summary>
    /// Function to create the code behind components for each entity from its code registry.
    /// </summary>
    /// <param name="entities">The entities to compile.</param>
    public static Task CompileAsync(IEnumerable<Entity> entities) => Task.Run(() =>
    {
        foreach (Entity entity in entities)
        {
            entity.Code = entity.CodeRegistry.Select(item => Compile(entity, item)).ToArray();
        }
    });

    /// <summary>
    /// Function to initialize every code module in a map.
    /// </summary>
    /// <param name="map">The controller for the map.</param>
    /// <param name="engine">The engine.</param>
    /// <param name="fontFactory">The font factory.</param>
    /// <param name="input">The input object.</param>
    public static void RunInitializers(MapController map, IEngine engine, GorgonFontFactory fontFactory, Input input)
    {
        // A copy, because initializers may create instances, whose modules join the list.
        foreach (CodeBehindComponent code in map.Map.CodeModules.ToArray())
        {
            code.Initialize(engine, map, fontFactory, input);
        }
    }
    #endregion
}
