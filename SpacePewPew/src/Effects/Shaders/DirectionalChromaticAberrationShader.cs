using System.Numerics;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Effects.Shaders;

/// <summary>
/// A chromatic aberration effect that shifts the red and blue channels along a direction.
/// </summary>
public class DirectionalChromaticAberrationShader
    : Gorgon2DEffect, IGorgon2DCompositorEffect
{
    #region Variables.
    // The pixel shader that shifts the channels.
    private GorgonPixelShader? _shader;
    // The constant buffer for the direction and intensity.
    private GorgonConstantBufferView? _settings;
    // The state for the pixel shader and its constant buffer.
    private Gorgon2DShaderState<GorgonPixelShader>? _shaderState;
    // The batch state for the pass, rebuilt when the default states change.
    private Gorgon2DBatchState? _batchState;
    // The distance of the shift, in texels.
    private float _intensity = 1;
    // The direction of the shift.
    private Vector2 _direction = Vector2.UnitX;
    // Flag to indicate that the settings must be written to the constant buffer before rendering.
    private bool _settingsChanged = true;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return how far, in texels, the red and blue channels are shifted.
    /// </summary>
    public float Intensity
    {
        get => _intensity;
        set
        {
            _intensity = value;
            _settingsChanged = true;
        }
    }

    /// <summary>
    /// Property to set or return the direction of the shift.
    /// </summary>
    public Vector2 Direction
    {
        get => _direction;
        set
        {
            _direction = value;
            _settingsChanged = true;
        }
    }
    #endregion

    #region Methods.
    /// <inheritdoc/>
    protected override void OnInitialize()
    {
        using Stream stream = GetType().Assembly.GetManifestResourceStream("SpacePewPew.Effects.Shaders.DirectionalChromaticAberration.hlsl");
        using var reader = new StreamReader(stream);

        _shader = GorgonShaderFactory.Compile<GorgonPixelShader>(Graphics, reader.ReadToEnd(), "DirectionalChromaticAberrationPS", GorgonGraphics.IsDebugEnabled, Macros, "(in memory)");
        _settings = GorgonConstantBufferView.CreateConstantBuffer(Graphics, new GorgonConstantBufferInfo(16)
        {
            Name = "Directional Chromatic Aberration Settings",
            Usage = ResourceUsage.Default
        });
        _shaderState = new Gorgon2DShaderStateBuilder<GorgonPixelShader>().Shader(_shader).ConstantBuffer(_settings, 1).Build();
        _batchState = null;
    }

    /// <inheritdoc/>
    protected override Gorgon2DBatchState OnGetBatchState(int passIndex, IGorgon2DEffectBuilders builders, bool defaultStatesChanged)
    {
        if ((defaultStatesChanged) || (_batchState is null))
        {
            _batchState = builders.BatchBuilder.PixelShaderState(_shaderState).Build(BatchStateAllocator);
        }

        return _batchState;
    }

    /// <inheritdoc/>
    protected override void OnBeforeRender(GorgonRenderTargetView output, bool sizeChanged)
    {
        if (!_settingsChanged)
        {
            return;
        }

        var settings = new Vector4(Direction, Intensity, 0);
        _settings!.Buffer.SetData(in settings);
        _settingsChanged = false;
    }

    /// <summary>
    /// Function to render the effect.
    /// </summary>
    /// <param name="texture">The image to process.</param>
    /// <param name="output">The target that receives the result.</param>
    public void Render(GorgonTexture2DView texture, GorgonRenderTargetView output)
    {
        BeginRender(output, null, null, null);
        BeginPass(0, output, null);
        Renderer.DrawFilledRectangle(new RectangleF(0, 0, output.Width, output.Height), GorgonColor.White, texture, new RectangleF(0, 0, 1, 1));
        EndPass(0, output);
        EndRender(output);
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        _settings?.Dispose();
        _shader?.Dispose();
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectionalChromaticAberrationShader"/> class.
    /// </summary>
    /// <param name="renderer">The renderer.</param>
    public DirectionalChromaticAberrationShader(Gorgon2D renderer)
        : base(renderer, "Directional Chromatic Aberration", "Chromatic aberration along a direction", 1)
    {
    }
    #endregion
}
