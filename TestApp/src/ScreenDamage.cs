using System.Numerics;
using Gorgon.Core;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using Gorgon.Timing;
using SharpDX;
using SpacePewPew;
using SpacePewPew.Renderers;
using Rectangle = SharpDX.Rectangle;
using RectangleF = SharpDX.RectangleF;
using Vector2 = System.Numerics.Vector2;

namespace TestApp;

// Renders a visual damage effect over the screen when the hull is damaged.
// 
// The damage here is just a bit of interference noise, and then possibly shifting
// parts of the input to the output.
internal class ScreenDamage
{
    private GorgonTexture2DInfo? _rtInfo;
    /// <summary>
    /// -1 means no damage pattern is showing. Any other value is the time the current pattern was
    /// generated.
    /// </summary>
    private float _animationStart = -1.0f;
    /// <summary>
    /// How long the current pattern stays on screen before a new one is generated. It is
    /// re-randomized each time.
    /// </summary>
    private float _timeOut = 0.25f;
    private readonly IEngine _engine;
    private Vector2 _screenShakeOffset;

    /// <summary>
    /// Property to set or return the percent where screen damage starts.
    /// </summary>
    /// <remarks>
    /// Typical values are between 0.2 and 0.5. Default is 0.3.
    /// </remarks>
    public float MaxHullPercent
    {
        get;
        set;
    } = 0.3f;

    /// <summary>
    /// Property to set or return the percentage where severe screen damage starts.
    /// </summary>
    /// <remarks>
    /// Typical values are between 0.1 and 0.3. Default is 0.2.
    /// </remarks>
    public float SeverePercent
    {
        get;
        set;
    } = 0.2f;

    /// <summary>
    /// Function to update the state of the damage effect.
    /// </summary>
    /// <param name="hullStrength">The current hull strength of the ship.</param>
    /// <param name="maxHull">The maximum hull strength of the ship.</param>
    /// <param name="viewSize">The current view size.</param>
    /// <returns><b>true</b> if the damage effect should be rendered, <b>false</b> if not.</returns>
    public bool Update(float hullStrength, float maxHull, Size2 viewSize)
    {
        // Lower values mean more damage.
        var intensity = (int)((1.0f - (hullStrength / (maxHull * MaxHullPercent))) * 100);

        // We're above maximum hull integrity, we have no damage.
        if (intensity <= 0)
        {
            // Resetting means the next damage generates a pattern at once.
            _animationStart = -1.0f;
            return false;
        }

        // We've got damage, but it's not time to replay the effect.
        if (_animationStart != -1.0f)
        {
            // The same pattern is kept until its time runs out, so it changes at 0.2 to 1 second
            // intervals rather than every frame.
            if (GorgonTiming.SecondsSinceStart - _animationStart < _timeOut)
            {
                return true;
            }            
        }

        // Apply the new timeout value to show damage overlay.
        _timeOut = GorgonRandom.RandomSingle(0.2f, 1.0f);

        // The previous pattern is discarded before building a new one.
        _interferenceLines.Clear();
        _interferenceDots.Clear();
        _rowShifts.Clear();
        _blocks.Clear();

        // With maxHull 100 and SeverePercent 0.2, shake starts at hull 10 or less. It is held for
        // the whole pattern, up to 32 pixels each way.
        if (hullStrength <= (maxHull * SeverePercent) * 0.5f)
        {
            // Screen shake when we're really hurting real bad.
            _screenShakeOffset = new Vector2(GorgonRandom.RandomSingle(-32, 32), GorgonRandom.RandomSingle(-32, 32));
        }
        else
        {
            _screenShakeOffset = Vector2.Zero;
        }
        
        // Each point of intensity adds one interference line and one dot. With maxHull 100 and
        // MaxHullPercent 0.3, damage starts below 30. Hull 15 gives (1 - 15 / 30) * 100 = 50
        // iterations, and hull 0 gives 100.
        for (var i = 0; i < intensity; ++i)
        {
            int row;
            
            // Every fifth iteration below the severe threshold adds one row shift and one block
            // together. Render reads _blocks with the _rowShifts index, so the two lists must stay
            // the same length.
            if (i % 5 == 0 && hullStrength < (maxHull * SeverePercent))
            {
                // Row shifts are only found when we're badly damaged.
                int shiftX = GorgonRandom.RandomInt32(-50, 50);
                int height = GorgonRandom.RandomInt32(10, 20);
                // The band's height is subtracted so the band stays inside the view.
                row = GorgonRandom.RandomInt32(0, viewSize.Height - height - 1);
                _rowShifts.Add((
                                       new Rectangle(shiftX, row, viewSize.Width, height),
                                       new GorgonColor(GorgonRandom.RandomSingle(0.0f, 1.0f),
                                                       GorgonRandom.RandomSingle(0.0f, 1.0f),
                                                       GorgonRandom.RandomSingle(0.0f, 1.0f))
                                      ));

                // Find source and destination.
                int dstX = GorgonRandom.RandomInt32(0, viewSize.Width - 32);
                // Positions stop 32 pixels short of the edges so the 32x32 block fits.
                int dstY = GorgonRandom.RandomInt32(0, viewSize.Height - 32);
                int srcX = GorgonRandom.RandomInt32(0, viewSize.Width - 32);
                int srcY = GorgonRandom.RandomInt32(0, viewSize.Height - 32);
                _blocks.Add((
                                       new Vector2(dstX, dstY),
                                       new Vector2(srcX, srcY)));
            }

            // Always show a line representing energy interference.
            int startX = GorgonRandom.RandomInt32(0, viewSize.Width - 1);
            row = GorgonRandom.RandomInt32(0, viewSize.Height - 1);
            // The line runs rightward from startX and ends inside the view width.
            float endX = startX + GorgonRandom.RandomInt32(1, viewSize.Width - startX - 1);
            _interferenceLines.Add((new Vector2(startX, row),
                                    GorgonRandom.RandomSingle(0.1f, 1.0f),
                                    endX));

            startX = GorgonRandom.RandomInt32(0, viewSize.Width - 1);
            row = GorgonRandom.RandomInt32(0, viewSize.Height - 1);
            _interferenceDots.Add((new Vector2(startX, row),
                                   GorgonRandom.RandomSingle(0.0f, 1.0f)));
        }

        // Restarts the hold timer for the new pattern.
        _animationStart = GorgonTiming.SecondsSinceStart;

        return true;
    }

    /// <summary>
    /// Function to render the damage effect.
    /// </summary>
    /// <param name="renderer">The 2D renderer to use.</param>
    /// <param name="output">The render target that will eventually hold our rendered output.</param>
    public void Render(IGorgon2DFluent renderer, GorgonRenderTarget2DView output)
    {
        // The target description is rebuilt only when the output size changes.
        if ((_rtInfo is null) 
            || (_rtInfo.Width != output.Width) 
            || (_rtInfo.Height != output.Height))
        {
            _rtInfo = new GorgonTexture2DInfo(output.Width, output.Height, BufferFormat.R8G8B8A8_UNorm)
                      {
                          Binding = TextureBinding.ShaderResource | TextureBinding.RenderTarget,
                          Name = "__Engine_Damage_Visual_RTV"
                      };
        }

        // The output is read as the source texture, so drawing goes to a rented target and is
        // blitted back. A texture cannot be bound for reading and as the render target at once.
        GorgonTexture2DView inputTexture = output.GetShaderResourceView();
        GorgonRenderTarget2DView rtv = _engine.RentRenderTarget(_rtInfo);

        _engine.SetRenderTarget(rtv, null);

        IGorgon2DDrawingFluent gfx = renderer.Begin();

        // The full input is copied, offset by the shake amount.
        gfx.DrawFilledRectangle(new RectangleF(_screenShakeOffset.X, _screenShakeOffset.Y, rtv.Width, rtv.Height), GorgonColor.White, inputTexture, new RectangleF(0, 0, 1.0f, 1.0f));

        if (_rowShifts.Count > 0)
        {
            for (var i = 0; i < _rowShifts.Count; ++i)
            {
                (Rectangle bounds, GorgonColor color) = _rowShifts[i];
                (Vector2 shiftDst, Vector2 shiftSrc) = _blocks[i];

                RectangleF rect = rtv.ToTexel(new Rectangle(0, bounds.Y, rtv.Width, bounds.Height));

                // The full row of the input is drawn starting at the shift, so it is squeezed or
                // stretched to fit and tinted by the row color. A shift of 20 on an 800 wide
                // target draws it 780 wide.
                gfx.DrawFilledRectangle(new RectangleF(bounds.X, bounds.Y, rtv.Width - bounds.X, bounds.Height),
                                        color,
                                        inputTexture,
                                        rect);

                rect = rtv.ToTexel(new Rectangle((int)shiftSrc.X, (int)shiftSrc.Y, 32, 32));

                gfx.DrawFilledRectangle(new RectangleF(shiftDst.X, shiftDst.Y, 32, 32),
                                        GorgonColor.White,
                                        inputTexture,
                                        rect);
            }
        }

        for (var i = 0; i < _interferenceDots.Count; ++i)
        {
            (Vector2 pos, float intensity) = _interferenceDots[i];

            // White scaled by the intensity, with alpha forced to 1, gives an opaque grey dot.
            gfx.DrawFilledRectangle(new RectangleF(pos.X, pos.Y, 3, 3), new GorgonColor(GorgonColor.White * intensity, 1.0f));
        }

        for (var i = 0; i < _interferenceLines.Count; ++i)
        {
            (Vector2 pos, float intensity, float endX) = _interferenceLines[i];

            gfx.DrawLine(pos.X, pos.Y, endX, pos.Y, new GorgonColor(GorgonColor.White, intensity));
        }

        gfx.End();

        _engine.Blit(rtv.GetShaderResourceView(), output, null, BlendModes.MaskAdd);
        // The target is returned only after the blit has read from it.
        _engine.ReturnRenderTarget(rtv);
    }

    private readonly List<(Vector2, Vector2)> _blocks = [];
    private readonly List<(Rectangle, GorgonColor)> _rowShifts = [];
    private readonly List<(Vector2, float, float)> _interferenceLines = [];
    private readonly List<(Vector2, float)> _interferenceDots = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenDamage"/> class.
    /// </summary>
    /// <param name="engine">The engine interface used to render PPP.</param>
    public ScreenDamage(IEngine engine) => _engine = engine;
}
