using System;
using SpacePewPew.Effects;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;

namespace SpacePewPew.Components;

/// <summary>
/// A component that renders a sprite that is affected by lighting.
/// </summary>
public class LitSpriteComponent
    : SpriteComponent
{
    #region Variables.
    // The current shader.
    private LitSpriteEffect _shader;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return the <see cref="SpriteTexture"/> for the normal map.
    /// </summary>
    public SpriteTexture NormalTexture
    {
        get;
        protected set;
    }

    /// <summary>
    /// Property to set or return the <see cref="SpriteTexture"/> for the specular map.
    /// </summary>
    public SpriteTexture SpecularTexture
    {
        get;
        protected set;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to allow an override to compare sprite shader settings.
    /// </summary>
    /// <param name="other">The other sprite component to compare with.</param>
    /// <returns><b>true</b> if all shader settings are exactly the same, <b>false</b> if not.</returns>
    protected override bool OnCompareShaderSettings(SpriteComponent other)
    {
        if (other is not LitSpriteComponent otherSprite)
        {
            return false;
        }

        // A missing normal or specular map counts as index -1, so two components that both lack
        // the map compare as equal.
        int normalIndex = NormalTexture?.ArrayIndex ?? -1;
        int specIndex = SpecularTexture?.ArrayIndex ?? -1;

        return normalIndex == (otherSprite.NormalTexture?.ArrayIndex ?? -1)
               && specIndex == (otherSprite.SpecularTexture?.ArrayIndex ?? -1);
    }

    /// <summary>Function called to update the shader.</summary>
    /// <param name="input">The input texture from the sprite.</param>
    /// <param name="output">The output render target.</param>
    protected override void OnUpdateShader(Gorgon.Graphics.Core.GorgonTexture2DView input, Gorgon.Graphics.Core.GorgonRenderTarget2DView output)
    {
        // -1 marks a missing map for the shader; the indices are pushed on every update because
        // the effect may be shared by other sprites.
        _shader.NormalIndex = NormalTexture?.ArrayIndex ?? -1;
        _shader.SpecularIndex = SpecularTexture?.ArrayIndex ?? -1;
    }

    /// <summary>
    /// Function called to retrieve the sprite shader.
    /// </summary>
    /// <param name="shader">The name of the shader to locate.</param>
    /// <param name="resources">The resources for the map.</param>
    /// <returns>The shader associated with the name.</returns>
    /// <remarks>
    /// Implementors must check this to ensure they are assigning a valid shader since some sprites can be unlit, and will not have lighting functionality.
    /// </remarks>
    protected override PewPewEffectCore OnGetSpriteShader(string shader, IMapResources resources)
    {
        // Lighting needs a LitSpriteEffect; any other or unregistered effect name fails here
        // instead of later at render time.
        _shader = resources.ShaderCache.FindEffect<LitSpriteEffect>(Quality.NotApplicable, shader)
            ?? throw new ArgumentException($"The effect '{shader}' is not registered with the system.",
                                           nameof(shader));
        return _shader;
    }

    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    /// <param name="resources">The resources for the map.</param>
    internal new void UpdateFromTemplate(LitSpriteComponentData data, IMapResources resources)
    {
        // The base refresh runs first so the lit maps below replace whatever it left behind.
        base.UpdateFromTemplate(data, resources);

        // A template without a normal map clears the old one to null rather than keeping it.
        NormalTexture = data.NormalTexture is null
            ? null
            : new SpriteTexture(data.NormalTexture);

        SpecularTexture = data.SpecularTexture is null
            ? null
            : new SpriteTexture(data.SpecularTexture);
    }

    /// <summary>
    /// Function to create a new <see cref="LitSpriteComponent"/> for an <see cref="Entity"/>.
    /// </summary>
    /// <param name="entity">The entity that owns this component.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    internal static LitSpriteComponent Create(Entity entity, LitSpriteComponentData data, IMapResources resources)
    {
        // The shader is loaded after construction because OnGetSpriteShader assigns _shader, which
        // the constructor has not yet set up.
        var result = new LitSpriteComponent(entity, data, resources);
        result.LoadShaderFromResources(resources);
        return result;
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="LitSpriteComponent"/> class.
    /// </summary>
    /// <param name="entity">The <see cref="Entity" /> that owns this <see cref="Component" />.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    protected LitSpriteComponent(Entity entity, LitSpriteComponentData data, IMapResources resources)
        : base(entity, data, resources)
    {
        // SpriteData is pointed at the lit data so later reads see the normal and specular
        // settings too.
        SpriteData = data;

        // Without a map in the data the property stays null, which the shader calls treat as index
        // -1.
        if (data.NormalTexture != null)
        {
            NormalTexture = new SpriteTexture(data.NormalTexture);
        }

        if (data.SpecularTexture != null)
        {
            SpecularTexture = new SpriteTexture(data.SpecularTexture);
        }
    }
    #endregion
}
