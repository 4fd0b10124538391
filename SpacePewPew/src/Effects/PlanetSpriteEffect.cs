using System.Numerics;
using Gorgon.Graphics.Core;
using Gorgon.Math;
using Gorgon.Renderers;
using SpacePewPew.Effects.Shaders;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Effects;

/// <summary>
/// An effect that renders a planet sprite as a sphere with the <see cref="PlanetSpriteEffectShader"/>.
/// </summary>
public class PlanetSpriteEffect
    : PewPewEffectCore, IPewPewBatchEffect
{
    #region Variables

    // The shader that we're wrapping.
    private readonly PlanetSpriteEffectShader _shader;

    #endregion

    #region Properties

    /// <summary>
    /// Property to set or return whether to draw only the diffuse sphere, without the G-buffer (for the glow map).
    /// </summary>
    public bool DiffuseOnly
    {
        get;
        set;
    }

    /// <summary>
    /// Property to set or return the texture array index of the normal map.
    /// </summary>
    public int NormalIndex
    {
        get;
        set;
    } = -1;

    /// <summary>
    /// Property to set or return the texture array index of the specular map.
    /// </summary>
    public int SpecularIndex
    {
        get;
        set;
    } = -1;

    /// <summary>
    /// Property to set or return the settings of the planet being drawn.
    /// </summary>
    public PlanetShaderSettings Settings
    {
        get;
        set;
    }

    /// <inheritdoc/>
    public override string DisplayName => "Planet Sprite Effect";

    #endregion

    #region Methods
    /// <inheritdoc/>
    protected internal override void InitializeProperties()
    {
    }

    /// <inheritdoc/>
    public void Begin(Gorgon2DGBuffer gBuffer, Gorgon2DBatchState batchState)
    {
        Vector2 rotation = Settings.StartingRotationAngle ?? Vector2.Zero;

        _shader.GBuffer = gBuffer;
        _shader.UpdateGpuParameters(new PlanetRenderData
        {
            RotationAngle = new Vector2(rotation.X.ToRadians(), rotation.Y.ToRadians())
        });

        // The depth-only pass is the one whose colour writes are masked to alpha.
        if (batchState.BlendState?.WriteMask == WriteMask.Alpha)
        {
            _shader.BeginDepthOnly(batchState.DepthStencilState);
        }
        else if (DiffuseOnly)
        {
            _shader.BeginDiffuseSphere(batchState.BlendState, batchState.DepthStencilState);
        }
        else
        {
            _shader.BeginLit(NormalIndex, SpecularIndex);
        }
    }

    /// <inheritdoc/>
    public void End() => _shader.End();

    /// <inheritdoc/>
    public override PewPewEffectCore Clone() => new PlanetSpriteEffect(Data, new PlanetSpriteEffectShader(Renderer), Resources);
    #endregion

    #region Constructor/Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetSpriteEffect"/> class.
    /// </summary>
    /// <param name="data">The data used to build the effect.</param>
    /// <param name="effect">The planet shader, a <see cref="PlanetSpriteEffectShader"/>.</param>
    /// <param name="resources">The resources for the map.</param>
    public PlanetSpriteEffect(ShaderData data, Gorgon2DEffect effect, IMapResources resources)
        : base(data, effect, resources) => _shader = (PlanetSpriteEffectShader)effect;
    #endregion
}
