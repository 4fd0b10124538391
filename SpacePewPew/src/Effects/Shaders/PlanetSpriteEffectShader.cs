using System.Numerics;
using Gorgon.Core;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using Gorgon.Renderers.Techniques;
using Gorgon.Memory;
using System.Runtime.CompilerServices;

namespace SpacePewPew.Effects.Shaders;

/// <summary>
/// A replacement shader for the planet renderer that draws the planet as a 3D sphere in 2D space.
/// </summary>
public class PlanetSpriteEffectShader
    : Gorgon2DEffect
{
    #region Constants.
    /// <summary>
    /// Selects the batch state in OnGetBatchState and the render target handling in OnBeforeRender
    /// and OnAfterRender.
    /// </summary>
    private enum EffectState
    {
        GBuffer = 0,
        Sphere = 1,
        GBufferSphere = 2,
        SphereDepthOnly = 3
    }
    #endregion

    #region Variables.
    /// <summary>
    /// Slot order is diffuse, normal, specular, position, matching the order bound in
    /// OnBeforeRender.
    /// </summary>
    private readonly GorgonRenderTarget2DView[] _targets = new GorgonRenderTarget2DView[4];
    private readonly GorgonGraphics _graphics;

    private Gorgon2DBatchState _sphereState;
    private Gorgon2DBatchState _sphereDepthOnlyState;
    private Gorgon2DBatchState _gbufferState;
    private Gorgon2DBatchState _gbufferSphereState;
    /// <summary>
    /// Holds the value last chosen by OnGetBatchState.
    /// </summary>
    private Gorgon2DBatchState _currentBatchState = Gorgon2DBatchState.DepthReadPremultipliedBlend;
    private GorgonVertexShader? _vertexShader;       // Vertex shader.
    private Gorgon2DShaderState<GorgonVertexShader> _vertexShaderState; // State object for the vertex shader.
    private GorgonPixelShader? _pixelGBufferShader;  // Pixel shader for G-Buffer rendering.
    private GorgonPixelShader? _pixelSphereGBufferShader; // Pixel shader for a lit spherical sprite.
    private GorgonPixelShader? _pixelSphereShader;  // Pixel shader for drawing sphere in 2D.
    private Gorgon2DShaderState<GorgonPixelShader> _pixelSphereGBufferShaderState;  // State for the lit spherical sprite shader.
    private Gorgon2DShaderState<GorgonPixelShader> _pixelSphereShaderState; // State for the sphere shader.
    private Gorgon2DShaderState<GorgonPixelShader> _pixelGBufferShaderState;    // State for the G-buffer shader.
    private GorgonConstantBufferView? _params;       // Constant buffer for shader parameters.
    private GorgonRenderTargetView? _originalTarget;
    private bool _initialized;
    /// <summary>
    /// The normal and specular indices last written to _params, or null before the first upload.
    /// BeginLit only uploads when they change.
    /// </summary>
    private (int sphereNormal, int sphereSpecular)? _indices;
    private GorgonConstantBufferView? _planetSettingsBuffer;
    private EffectState _state;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the g-buffer instance assigned to the rendering effect.
    /// </summary>
    public IGorgonGBuffer GBuffer
    {
        get;
        set;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// The target slots only reference g-buffer textures, so they are cleared, not disposed.
    /// Interlocked.Exchange nulls each field, so a second Dispose skips them.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        Array.Clear(_targets, 0, _targets.Length);

        GorgonConstantBufferView? planetSettings = Interlocked.Exchange(ref _planetSettingsBuffer, null);
        GorgonConstantBufferView? parms = Interlocked.Exchange(ref _params, null);
        GorgonPixelShader? pixelSphereGBufferShader = Interlocked.Exchange(ref _pixelSphereGBufferShader, null);
        GorgonPixelShader? pixelGBufferShader = Interlocked.Exchange(ref _pixelGBufferShader, null);
        Interlocked.Exchange(ref _pixelSphereShader, null)?.Dispose();
        Interlocked.Exchange(ref _vertexShader, null)?.Dispose();
        planetSettings?.Dispose();
        parms?.Dispose();
        pixelSphereGBufferShader?.Dispose();
        pixelGBufferShader?.Dispose();
    }

    protected override Gorgon2DBatchState OnGetBatchState(int passIndex, IGorgon2DEffectBuilders builders, bool defaultStatesChanged)
    {
        // OnInitialize sets _gbufferState to null, which forces a rebuild with the newly compiled
        // shaders. Changed default states also force a rebuild.
        if (defaultStatesChanged || _gbufferState is null)
        {
            var blendBuilder = new GorgonBlendStateBuilder();

            // This is to make sure we begin to draw again. We have to inform the batch system of the state change.
            _gbufferSphereState = builders.BatchBuilder.PixelShaderState(_pixelSphereGBufferShaderState)
                .VertexShaderState(_vertexShaderState)
                .Build(BatchStateAllocator);

            _gbufferState = builders.BatchBuilder.PixelShaderState(_pixelGBufferShaderState).Build(BatchStateAllocator);

            // Resets the vertex shader so plain sphere drawing uses the renderer's default vertex
            // shader, not the g-buffer one.
            _sphereState = builders.BatchBuilder.PixelShaderState(_pixelSphereShaderState)
                .ResetShader(ShaderType.Vertex)
                .Build(BatchStateAllocator);

            // No colour channel is written, so colour targets keep their contents. Depth is still
            // written according to the depth state passed in.
            _sphereDepthOnlyState = builders.BatchBuilder.BlendState(blendBuilder.ResetTo(GorgonBlendState.Default)
                .WriteMask((WriteMask)0))
                .Build(BatchStateAllocator);
        }

        // Any state not listed, including GBuffer, uses the plain g-buffer state.
        _currentBatchState = _state switch
        {
            EffectState.GBufferSphere => _gbufferSphereState,
            EffectState.Sphere => _sphereState,
            EffectState.SphereDepthOnly => _sphereDepthOnlyState,
            _ => _gbufferState,
        };

        return _currentBatchState;
    }

    protected override void OnBeforeRender(GorgonRenderTargetView output, bool sizeChanged)
    {
        // Captured before any rebinding, so OnAfterRender can restore it.
        _originalTarget = Graphics.RenderTargets[0];

        // Only the lit mode switches to the four g-buffer targets. The other modes draw to
        // whatever is already bound.
        if (_state != EffectState.GBufferSphere)
        {
            return;
        }

        if (sizeChanged)
        {
            Resize(output.Width, output.Height);
        }

        _targets[0] = GBuffer.DiffuseTarget;
        _targets[1] = GBuffer.NormalTarget;
        _targets[2] = GBuffer.SpecularTarget;
        _targets[3] = GBuffer.PositionTarget;
        // The current depth/stencil view is kept so depth testing carries across the g-buffer
        // pass.
        Graphics.SetRenderTargets(_targets, Graphics.DepthStencilView);
    }

    protected override void OnAfterRender(GorgonRenderTargetView output)
    {
        // Depth-only leaves the current target bound.
        if (_state == EffectState.SphereDepthOnly)
        {
            return;
        }

        Graphics.SetRenderTarget(_originalTarget, Graphics.DepthStencilView);
    }

    /// <summary>
    /// Function to initialize any shader instances and supplementary objects used by the custom shader instance.
    /// </summary>
    protected override void OnInitialize()
    {
        if (_initialized)
        {
            return;
        }

        using Stream? stream = GetType().Assembly.GetManifestResourceStream("SpacePewPew.Effects.Shaders.Planetoid.hlsl");

        if (stream is null)
        {
            throw new GorgonException(GorgonResult.CannotCompile, "Shader resource stream not found.");
        }
        using var sr = new StreamReader(stream);

        string shaderText = sr.ReadToEnd();

        // The vertex shader is compiled without Macros. The pixel shaders below use them.
        _vertexShader = GorgonShaderFactory.Compile<GorgonVertexShader>(_graphics, shaderText, "GorgonVertexShaderGBuffer", GorgonGraphics.IsDebugEnabled, sourcePath: "(in memory)");
        // Sized for one Vector4 (normal index, specular index, 3, 0), written in BeginLit.
        _params = GorgonConstantBufferView.CreateConstantBuffer(_graphics, new GorgonConstantBufferInfo(Unsafe.SizeOf<Vector4>())
        {
            Name = "GBuffer Parameters",
            Usage = ResourceUsage.Default
        });

        _pixelSphereGBufferShader = GorgonShaderFactory.Compile<GorgonPixelShader>(Graphics, shaderText, "SphereGBufferPS", GorgonGraphics.IsDebugEnabled, Macros, "(in memory)");
        _pixelSphereShader = GorgonShaderFactory.Compile<GorgonPixelShader>(Graphics, shaderText, "SpherePS", GorgonGraphics.IsDebugEnabled, Macros, "(in memory)");
        _pixelGBufferShader = GorgonShaderFactory.Compile<GorgonPixelShader>(Graphics, shaderText, "GorgonPixelShaderGBuffer", GorgonGraphics.IsDebugEnabled, Macros, "(in memory)");
        _planetSettingsBuffer = GorgonConstantBufferView.CreateConstantBuffer(Graphics, new GorgonConstantBufferInfo(PlanetRenderData.SizeInBytes)
        {
            Name = "Planet Render Effect Data",
            Usage = ResourceUsage.Dynamic
        });

        var vertexShaderBuilder = new Gorgon2DShaderStateBuilder<GorgonVertexShader>();
        var pixelShaderBuilder = new Gorgon2DShaderStateBuilder<GorgonPixelShader>();

        // Create state objects.
        _vertexShaderState = vertexShaderBuilder.Shader(_vertexShader).Build();
        // _params goes to pixel constant slot 1, and the planet settings go to slot 2. The plain
        // sphere shader binds nothing at slot 1.
        _pixelGBufferShaderState = pixelShaderBuilder.Shader(_pixelGBufferShader).ConstantBuffer(_params, 1).Build();
        _pixelSphereGBufferShaderState = pixelShaderBuilder.Shader(_pixelSphereGBufferShader).ConstantBuffer(_planetSettingsBuffer, 2).Build();
        _pixelSphereShaderState = pixelShaderBuilder.Shader(_pixelSphereShader).ConstantBuffer(null, 1).Build();

        // Clear the render batch states so we build fresh ones.
        _gbufferState = null;
        _initialized = true;
    }

    public void ClearGBuffer() => GBuffer.ClearGBuffer();

    public void Resize(int width, int height)
    {
        // Unbinds the diffuse target first, so it is not bound while the g-buffer resizes its
        // targets. The depth/stencil view stays bound for the g-buffer pass.
        if (_graphics.RenderTargets[0] == GBuffer.DiffuseTarget)
        {
            _graphics.SetRenderTarget(null!, _graphics.DepthStencilView);
        }

        GBuffer.Resize(width, height);
    }

    public void End()
    {
        EndPass(0, GBuffer.DiffuseTarget);
        base.EndRender(GBuffer.DiffuseTarget);
    }

    /// <summary>
    /// Function to update the planet shader constant buffer with the supplied loop data.
    /// </summary>
    /// <param name="gpuParams">The GPU parameters to upload.</param>
    public void UpdateGpuParameters(in PlanetRenderData gpuParams)
    {
        // UpdateGpuParameters relies on Precache to run OnInitialize, which creates the buffer.
        if (_planetSettingsBuffer is null)
        {
            Precache();
        }

        _planetSettingsBuffer!.Buffer.SetData(in gpuParams);
    }

    public void BeginDiffuseSphere(GorgonBlendState? blendState = null, GorgonDepthStencilState? depthStencilState = null)
    {
        if (_vertexShader is null)
        {
            Precache();
        }

        _state = EffectState.Sphere;
        // Draws into whatever is bound at slot 0. Premultiplied blending and less-or-equal depth
        // testing are used when none are supplied.
        BeginRender(_graphics.RenderTargets[0]!, blendState ?? GorgonBlendState.Premultiplied, depthStencilState ?? GorgonDepthStencilState.DepthLessEqualEnabled, GorgonRasterState.Default);
        BeginPass(0, _graphics.RenderTargets[0], null);
    }

    public void BeginDepthOnly(GorgonDepthStencilState depthState)
    {
        if (_vertexShader is null)
        {
            Precache();
        }

        _state = EffectState.SphereDepthOnly;
        BeginRender(GBuffer.DiffuseTarget, GorgonBlendState.Premultiplied, depthState, GorgonRasterState.Default);
        BeginPass(0, GBuffer.DiffuseTarget, null);
    }

    public void BeginLit(int normalIndex, int specularIndex)
    {
        if (_vertexShader is null)
        {
            Precache();
        }

        _state = EffectState.GBufferSphere;
        // The constant buffer is written on the first call, then only when either index differs
        // from the last upload.
        if (_indices != (normalIndex, specularIndex))
        {
            // Update the buffer.
            var bufferData = new Vector4(normalIndex, specularIndex, 3, 0);
            _params!.Buffer.SetData(in bufferData);
            _indices = (normalIndex, specularIndex);
        }

        // Depth is tested but not written, so lit spheres do not occlude each other through the
        // depth buffer.
        BeginRender(GBuffer.DiffuseTarget, GorgonBlendState.Premultiplied, GorgonDepthStencilState.DepthLessEqualEnabledNoWrite, null);
        BeginPass(0, GBuffer.DiffuseTarget, null);
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// The effect has a single pass, which is why every Begin and End uses pass 0.
    /// </summary>
    public PlanetSpriteEffectShader(Gorgon2D renderer)
        : base(renderer, "Planet Render Effect", "Planet Rendering Effect", 1)
    {
        _graphics = renderer.Graphics;
    }
    #endregion
}
