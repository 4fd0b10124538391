using System.Numerics;
using Gorgon.Graphics.Core;
using Gorgon.Math;
using SpacePewPew.Effects;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Components;

/// <summary>
/// A component that renders a sprite which displaces what was rendered behind it.
/// </summary>
public class DisplacementSpriteComponent
    : SpriteComponent
{
    #region Variables.
    // The data backing this component.
    private readonly DisplacementSpriteComponentData _data;
    // The current shader.
    private DisplacementEffect _shader;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return the strength of the displacement.
    /// </summary>
    public float Strength
    {
        get => _data.Strength;
        set => _data.Strength = value;
    }

    /// <summary>
    /// Property to set or return the scale applied to the chromatic aberration.
    /// </summary>
    public Vector2 ChromaticAberrationScale
    {
        get => _data.ChromaticAberrationScale;
        set => _data.ChromaticAberrationScale = value;
    }
    #endregion

    #region Methods.
    /// <inheritdoc/>
    protected override bool OnCompareShaderSettings(SpriteComponent other) => other is DisplacementSpriteComponent otherSprite
                                                                               && otherSprite.Strength.EqualsEpsilon(Strength)
                                                                               && otherSprite.ChromaticAberrationScale.Equals(ChromaticAberrationScale);

    /// <inheritdoc/>
    protected override void OnUpdateShader(GorgonTexture2DView input, GorgonRenderTarget2DView output)
    {
        // The effect is shared, so the background, target and settings are pushed before each batch.
        _shader.BackgroundTexture = input;
        _shader.OutputTarget = output;
        _shader.Strength = Strength;
        _shader.ChromaticAberrationScale = ChromaticAberrationScale;
    }

    /// <inheritdoc/>
    protected override PewPewEffectCore OnGetSpriteShader(string shader, IMapResources resources)
    {
        _shader = resources.ShaderCache.FindEffect<DisplacementEffect>(Quality.NotApplicable, shader)
            ?? throw new ArgumentException($"The effect '{shader}' is not registered with the system.", nameof(shader));
        return _shader;
    }

    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    /// <param name="resources">The resources for the map.</param>
    internal new void UpdateFromTemplate(DisplacementSpriteComponentData data, IMapResources resources)
    {
        base.UpdateFromTemplate(data, resources);
        Strength = data.Strength;
        ChromaticAberrationScale = data.ChromaticAberrationScale;
    }

    /// <summary>
    /// Function to create a new <see cref="DisplacementSpriteComponent"/> for an <see cref="Entity"/>.
    /// </summary>
    /// <param name="entity">The entity that owns this component.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    internal static DisplacementSpriteComponent Create(Entity entity, DisplacementSpriteComponentData data, IMapResources resources)
    {
        var result = new DisplacementSpriteComponent(entity, data, resources);
        result.LoadShaderFromResources(resources);
        return result;
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="DisplacementSpriteComponent"/> class.
    /// </summary>
    /// <param name="entity">The entity that owns this component.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    protected DisplacementSpriteComponent(Entity entity, DisplacementSpriteComponentData data, IMapResources resources)
        : base(entity, data, resources) => _data = data;
    #endregion
}
