using System.Numerics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Effects;

/// <summary>
/// An effect that renders sprites into the G-buffer with their normal and specular maps, for the lighting pass.
/// </summary>
/// <remarks>
/// The maps are slices of the sprite's texture array, at <see cref="NormalIndex"/> and <see cref="SpecularIndex"/> (-1 for none).
/// </remarks>
public class LitSpriteEffect
    : PewPewEffectCore, IPewPewBatchEffect
{
    #region Variables

    // The G-buffer targets (diffuse, normal, specular, position) bound while rendering.
    private readonly GorgonRenderTarget2DView[] _targets = new GorgonRenderTarget2DView[4];
    // The builder for the batch state that carries the pixel shader.
    private readonly Gorgon2DBatchStateBuilder _batchBuilder = new();
    // The G-buffer pixel shader.
    private GorgonPixelShader? _shader;
    // The constant buffer for the normal and specular map indices.
    private GorgonConstantBufferView? _params;
    // The state for the pixel shader and its constant buffer.
    private Gorgon2DShaderState<GorgonPixelShader>? _shaderState;
    // The render target bound before Begin, bound again by End.
    private GorgonRenderTargetView? _originalTarget;

    #endregion

    #region Properties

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

    /// <inheritdoc/>
    public override string DisplayName => "Lit Sprite Effect";

    #endregion

    #region Methods
    /// <inheritdoc/>
    protected internal override void InitializeProperties()
    {
    }

    // Compiles the G-buffer pixel shader, which lives in the planet shader's file.
    private void Initialize()
    {
        using Stream stream = typeof(LitSpriteEffect).Assembly.GetManifestResourceStream("SpacePewPew.Effects.Shaders.Planetoid.hlsl");
        using var reader = new StreamReader(stream);

        _shader = GorgonShaderFactory.Compile<GorgonPixelShader>(Graphics, reader.ReadToEnd(), "GorgonPixelShaderGBuffer", GorgonGraphics.IsDebugEnabled, sourcePath: "(in memory)");
        _params = GorgonConstantBufferView.CreateConstantBuffer(Graphics, new GorgonConstantBufferInfo(16)
        {
            Name = "Lit Sprite Parameters",
            Usage = ResourceUsage.Default
        });
        _shaderState = new Gorgon2DShaderStateBuilder<GorgonPixelShader>().Shader(_shader).ConstantBuffer(_params, 1).Build();
    }

    /// <inheritdoc/>
    public void Begin(Gorgon2DGBuffer gBuffer, Gorgon2DBatchState batchState)
    {
        if (_shaderState is null)
        {
            Initialize();
        }

        var indices = new Vector4(NormalIndex, SpecularIndex, 3, 0);
        _params!.Buffer.SetData(in indices);

        _originalTarget = Graphics.RenderTargets[0];
        _targets[0] = gBuffer.DiffuseTarget;
        _targets[1] = gBuffer.NormalTarget;
        _targets[2] = gBuffer.SpecularTarget;
        _targets[3] = gBuffer.PositionTarget;
        Graphics.SetRenderTargets(_targets, Graphics.DepthStencilView);

        Renderer.Begin(_batchBuilder.ResetTo(batchState).PixelShaderState(_shaderState).Build());
    }

    /// <inheritdoc/>
    public void End()
    {
        Renderer.End();
        Graphics.SetRenderTarget(_originalTarget, Graphics.DepthStencilView);
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _params?.Dispose();
            _shader?.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <inheritdoc/>
    public override PewPewEffectCore Clone() => new LitSpriteEffect(Data, Renderer, Resources);
    #endregion

    #region Constructor/Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="LitSpriteEffect"/> class.
    /// </summary>
    /// <param name="data">The data used to build the effect.</param>
    /// <param name="renderer">The renderer.</param>
    /// <param name="resources">The resources for the map.</param>
    public LitSpriteEffect(ShaderData data, Gorgon2D renderer, IMapResources resources)
        : base(data, renderer, resources)
    {
    }
    #endregion
}
