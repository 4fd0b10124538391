/*
 * Draws the in-game HUD as a code-behind component: a circular radar in the top-right corner,
 * shield, hull and speed bars in the bottom-left, small health bars over other ships and a
 * "Paused" label. Each GUI pass rents two temporary render targets and draws the radar and bars
 * into the first, using a stencil so radar contents stay inside the ellipse. At high quality it
 * runs the effect in _fx on that target into the second, then layers scene, health bars, glow and
 * the sharp GUI onto the output. The stencil, the two batch states, the private radar camera and
 * the icon and text sprites are built in OnInitialize, which must run before OnGuiRender. The
 * stencil is torn down and rebuilt around window resizes, and OnShutdown unsubscribes from those
 * events and releases what OnInitialize acquired.
 */
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Graphics.Fonts;
using Gorgon.Math;
using Gorgon.Renderers;
using Gorgon.Renderers.Cameras;
using SharpDX;
using SpacePewPew;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Effects;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Renderers;
using System;
using System.Linq;
using System.Numerics;
using System.Threading;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

#nullable enable

namespace TestApp {
    public class GuiTest : CodeBehindComponent {
        /// <summary>
        /// Shrink factor from camera-projected positions to radar pixels, also used to scale planet
        /// icon sizes and as the 16 px height of the status bars.
        /// </summary>
        private const float Scale = 16f;

        private GorgonTextSprite _textSprite = null!;
        private GorgonFont _font = null!;
        private Ship _mainShipEntity = null!;
        private EngineComponent _shipEngine = null!;
        /// <summary>
        /// Depth/stencil buffer matching the output size. It is disposed when the window starts
        /// resizing, recreated once the resize completes, and checked against _regionSize every
        /// frame.
        /// </summary>
        private GorgonDepthStencil2DView _stencil = null!;
        /// <summary>
        /// Batch state for the radar background ellipse, which marks the stencil with reference
        /// value 1; _modStencilRead then tests against those marks so later radar drawing is
        /// clipped to the ellipse.
        /// </summary>
        private Gorgon2DBatchState _modStencilDraw = null!;
        private Gorgon2DBatchState _modStencilRead = null!;
        private GorgonTexture2DView _radarIconTexture = null!;
        private GorgonSprite _shipIcon = null!;
        private BloomEffect _fx = null!;
        private Camera _camera = null!;
        /// <summary>
        /// Last known output region size. Both the stencil and the rented render-target description
        /// are compared against it each frame.
        /// </summary>
        private Size2 _regionSize;
        /// <summary>
        /// Description used to rent the two temporary GUI targets. It is null until the first frame
        /// and is rebuilt whenever the output size changes.
        /// </summary>
        private GorgonTexture2DInfo _rtvInfo = null!;

        /// <summary>
        /// Sizes the stencil from _regionSize, so _regionSize must be updated first; callers
        /// dispose the previous buffer before calling.
        /// </summary>
        private void CreateStencil() {
            _stencil = Engine!.CreateDepthStencil(new GorgonTexture2DInfo(_regionSize.Width, _regionSize.Height, BufferFormat.D24_UNorm_S8_UInt) {
                Name = "Radar Stencil",
                Usage = ResourceUsage.Default,
                Binding = TextureBinding.DepthStencil
            });
        }

        private void Engine_WindowResized(object? sender, SwapChainResizedEventArgs e) {
            _regionSize = new(Engine!.OutputRegion.Width, Engine.OutputRegion.Height);
            CreateStencil();
        }

        /// <summary>
        /// Interlocked.Exchange nulls the field while taking the old buffer, so the same buffer is
        /// not disposed twice if OnShutdown or another resize runs later.
        /// </summary>
        private void Engine_WindowResizing(object? sender, SwapChainResizingEventArgs e) => Interlocked.Exchange(ref _stencil, null)?.Dispose();

        /// <summary>
        /// Maps an entity into radar pixel space. Example: on a 1920x1080 output the offset is
        /// 480x480. A projected point of (240,240) becomes 240/16 + (240 - 15) = 240 on each axis,
        /// and X is then shifted by 1920 - 480 = 1440 to 1680, the radar's centre in the top-right
        /// corner. Z passes through unchanged.
        /// </summary>
        private Vector3 GetRadarPos(TransformComponent transform, Camera camera, Vector2 offset) {
            var t = transform.GetProjectedPosition(camera);
            // Dividing by Scale shrinks positions toward the origin; adding half the radar size
            // minus that half divided by Scale puts the shrunken view's centre back at the radar's
            // centre.
            t = t / Scale + new Vector3(offset.X * 0.5f - offset.X * 0.5f / Scale, offset.Y * 0.5f - offset.Y * 0.5f / Scale, 0);
            t = new Vector3(_stencil.Width - offset.X + t.X, t.Y, t.Z);

            return t;
        }

        /// <summary>
        /// Draws into whatever target and stencil the caller has bound. Parallax is switched off
        /// for the whole method, so projections use unshifted positions, and it is switched back on
        /// at the end.
        /// </summary>
        private void RenderGlowingGuiElements(IGorgon2DFluent renderer) {
            // Returns before the parallax flag is touched, so an early exit leaves it unchanged.
            if (CurrentMap!.Cameras.Count == 0) {
                return;
            }

            TransformComponent.DisableParallax = true;
            // Follows the main camera so the radar stays centred on the same point as the main
            // view.
            _camera.Transform.LocalPosition = CurrentMap.MainCamera.Transform.LocalPosition;
            // Radar size: a quarter of the width by about 4/9 of the height, rounded up. On a
            // 1920x1080 output that gives 480x480, anchored to the top-right.
            Vector2 offset = new(((_stencil.Width * 0.25f).FastCeiling()), ((_stencil.Height * 0.444444f).FastCeiling()));
            _camera.ViewSize = new Size2((int)offset.X, (int)offset.Y);

            // Shows the player position multiplied by 1000 with one decimal, e.g. (1.2345, -0.5)
            // becomes "1234.5x-500.0".
            string posText = $"{_mainShipEntity.Status.Position.X * 1000f:0.0}x{_mainShipEntity.Status.Position.Y * 1000f:0.0}";
            var size = GorgonTextFormat.MeasureText(posText, renderer.DefaultFont).Truncate();
            // Label strip across the radar's width near its bottom. For a 480 radar and 20 px text
            // it starts at y = 480 - 20 - 30 = 430 and is 36 px tall, so it ends at 466, inside
            // the circle.
            var boundsMin = new RectangleF(_stencil.Width - offset.X, offset.Y - size.Height - Scale * 1.875f, offset.X, size.Height + Scale);

            // The 1 px inset keeps the 30% black disc just inside the radar box, and the same
            // ellipse defines the stencil area for the clipped batch below.
            renderer.Begin(_modStencilDraw)
                .DrawFilledEllipse(new RectangleF(_stencil.Width - offset.X + 1, 1, offset.X - 2, offset.Y - 2), new GorgonColor(GorgonColor.Black, 0.3f))
                .End();

            // Planets, ships, the player dot, the ring, the label strip and the text in this batch
            // are all clipped by the stencil.
            IGorgon2DDrawingFluent draw = renderer.Begin(_modStencilRead);

            // Iterates from last to first, so planets earlier in the list are drawn on top of
            // later ones.
            for (int i = CurrentMap.Planets.Count - 1; i >= 0; i--) {
                Planet item = CurrentMap.Planets[i];

                var iconSize = new Size2F(item.Radar.IconSize / Scale, item.Radar.IconSize / Scale);
                var radius = new Size2F(iconSize.Width * 0.5f, iconSize.Height * 0.5f);
                var pos = GetRadarPos(item.Transform, _camera, offset);

                // Cheap culling against the radar's horizontal span, widened by the icon radius so
                // partly visible icons still draw; the stencil clips the remainder.
                if (pos.X + radius.Width <= _stencil.Width - offset.X || pos.X - radius.Width > _stencil.Width) {
                    continue;
                }

                if (pos.Y + radius.Height < 0 || pos.Y - radius.Height >= offset.Y) {
                    continue;
                }

                // The colour is multiplied by its own alpha before drawing.
                draw.DrawFilledEllipse(new RectangleF(pos.X - radius.Width, pos.Y - radius.Height, iconSize.Width, iconSize.Height), item.Radar.Color * item.Radar.Color.Alpha);
            }

            // The player's ship is skipped; it is drawn separately as the white dot.
            if (CurrentMap.Ships.Count > 1) {
                for (int i = CurrentMap.Ships.Count - 1; i >= 0; i--) {
                    Ship item = CurrentMap.Ships[i];
                    if (item == _mainShipEntity) {
                        continue;
                    }

                    ShipFaction faction = item.Status.Faction;
                    ShipFaction mainFaction = _mainShipEntity.Status.Faction;

                    // Cloaked ships of other factions never appear on the radar; cloaked ships of
                    // the player's own faction still do.
                    if (item.Status.IsCloaked && faction != mainFaction) {
                        continue;
                    }

                    if (!item.IsVisible) {
                        continue;
                    }

                    // Good ships are green, or dark green when cloaked. Bad ships are red, and any
                    // other faction is yellow.
                    GorgonColor color = faction switch {
                        ShipFaction.Good => item.Status.IsCloaked ? GorgonColor.DarkGreen : GorgonColor.GreenPure,
                        ShipFaction.Bad => GorgonColor.RedPure,
                        _ => GorgonColor.YellowPure
                    };

                    var pos = GetRadarPos(item.Transform, _camera, offset);

                    // The 6 px margin roughly covers the 8x12 icon, so ships just outside the box
                    // are still drawn and then clipped.
                    if (pos.X <= (_stencil.Width - (offset.X + 6)) || pos.X > _stencil.Width + 6) {
                        continue;
                    }

                    if (pos.Y < -6 || pos.Y >= offset.Y + 6) {
                        continue;
                    }

                    // One sprite is reused for every ship; angle, position and colour are
                    // overwritten before each draw.
                    _shipIcon.Angle = item.Transform.Angle;
                    _shipIcon.Position = pos.ToVector2();
                    _shipIcon.Color = color;

                    draw.DrawSprite(_shipIcon);
                }
            }

            // The player is always drawn last as an 8x8 white dot centred on its radar position.
            var shipPos = GetRadarPos(_mainShipEntity.Transform, _camera, offset);

            // In order: the player dot, a gray ring inset 3 px from the radar edge, the
            // translucent label strip, and the coordinates text centred on the strip and nudged 4
            // px right.
            draw.DrawFilledEllipse(new RectangleF(shipPos.X - 4, shipPos.Y - 4, 8, 8), GorgonColor.White)
                .DrawEllipse(new RectangleF(_stencil.Width - (offset.X - 3), 3, offset.X - 6, offset.Y - 6), GorgonColor.Gray70, 1, 3)
                .DrawFilledRectangle(boundsMin, new GorgonColor(GorgonColor.SteelBlue * 0.5f, 0.5f))
                .DrawString(posText, new Vector2(_stencil.Width - offset.X * 0.5f - size.Width * 0.5f + 4, boundsMin.Y + (boundsMin.Height * 0.5f - (size.Height * 0.5f))))
                .End();

            // Ratios are clamped to 0..1 so the 200 px bars never overrun or go negative.
            float healthFade = (_mainShipEntity.Status.HullStrength / _mainShipEntity.ShipConfiguration.MaxHull).Clamp(0, 1);
            float curSpeedRate = (_shipEngine.CurrentSpeed / _mainShipEntity.ShipConfiguration.MaxVelocitySpec).Clamp(0, 1);
            float tgtSpeedRate = (_shipEngine.TargetSpeed / _mainShipEntity.ShipConfiguration.MaxVelocitySpec).Clamp(0, 1);

            // A default batch with no stencil state, so the status bars are not clipped to the
            // radar.
            draw = renderer.Begin();

            if (_mainShipEntity.Shields is not null) {
                float shieldFade = (_mainShipEntity.Shields.CurrentShieldStrength / _mainShipEntity.Shields.MaxShieldStrengthSpec).Clamp(0, 1);

                // Rows from the bottom: speed at height - 24, hull at height - 48 and the optional
                // shield at height - 72, each with a half-transparent black backing.
                draw.DrawFilledRectangle(new RectangleF(4, Engine!.OutputRegion.Height - 72, 200, Scale), new GorgonColor(GorgonColor.Black, 0.5f))
                    .DrawFilledRectangle(new RectangleF(4, Engine!.OutputRegion.Height - 72, 200 * shieldFade, Scale), GorgonColor.BluePure);
            }

            // Hull colour banding comes from overdraw. At 80% (160 px) red covers 0-50, yellow
            // 50-100 and green 100-160. At 30% (60 px) only red 0-50 and yellow 50-60 are visible.
            // The thin 4 px light-green line inside the speed bar marks the target speed.
            draw.DrawFilledRectangle(new RectangleF(4, Engine!.OutputRegion.Height - 24, 200, Scale), new GorgonColor(GorgonColor.Black, 0.5f))
                .DrawFilledRectangle(new RectangleF(4, Engine!.OutputRegion.Height - 48, 200, Scale), new GorgonColor(GorgonColor.Black, 0.5f))
                .DrawFilledRectangle(new RectangleF(4, Engine!.OutputRegion.Height - 24, 200 * curSpeedRate, Scale), GorgonColor.DarkGreen)
                .DrawFilledRectangle(new RectangleF(4, Engine!.OutputRegion.Height - 18, 200 * tgtSpeedRate, 4), new GorgonColor(GorgonColor.LightGreen, 0.65f))
                .DrawFilledRectangle(new RectangleF(4, Engine!.OutputRegion.Height - 48, (200 * healthFade).Min(200), Scale), GorgonColor.GreenPure)
                .DrawFilledRectangle(new RectangleF(4, Engine.OutputRegion.Height - 48, (200 * healthFade).Min(100), Scale), GorgonColor.YellowPure)
                .DrawFilledRectangle(new RectangleF(4, Engine.OutputRegion.Height - 48, (200 * healthFade).Min(50), Scale), GorgonColor.RedPure);

            if (_mainShipEntity.Shields is not null) {
                draw.DrawRectangle(new RectangleF(4, Engine.OutputRegion.Height - 72, 200, Scale), new GorgonColor(GorgonColor.White, 0.125f));
            }

            draw.DrawRectangle(new RectangleF(4, Engine.OutputRegion.Height - 24, 200, Scale), new GorgonColor(GorgonColor.White, 0.125f))
                .DrawRectangle(new RectangleF(4, Engine.OutputRegion.Height - 48, 200, Scale), new GorgonColor(GorgonColor.White, 0.125f))
                .End();

            TransformComponent.DisableParallax = false;
        }

        /// <summary>
        /// Binds the output itself and draws health bars over every on-screen ship except the
        /// player. At high quality this runs before the glow and GUI are layered on.
        /// </summary>
        private void DrawHealthBars(GorgonRenderTarget2DView output, IGorgon2DFluent renderer) {
            Engine!.SetRenderTarget(output);

            IGorgon2DDrawingFluent draw = renderer.Begin();

            for (int i = 0; i < CurrentMap!.Ships.Count; i++) {
                Ship item = CurrentMap.Ships[i];
                ShipFaction faction = item.Status.Faction;
                ShipFaction mainFaction = _mainShipEntity.Status.Faction;
                // X and Y are converted from camera view units to output pixels, e.g. a 1920 wide
                // output with a 960 wide view doubles X. Y is lifted 6 units first. Width and
                // height stay unscaled and are used only for the visibility test.
                Rectangle regionLow = new((int)(item.Aabb.Bounds.X * ((float)Engine.OutputRegion.Width / Engine.CurrentCamera!.ViewSize.Width)),
                                          (int)((item.Aabb.Bounds.Y - 6) * ((float)Engine.OutputRegion.Height / Engine.CurrentCamera!.ViewSize.Height)),
                                          (int)item.Aabb.Bounds.Width,
                                          (int)item.Aabb.Bounds.Height + 6);

                // Skips ships whose box misses the output, and skips the player, whose status is
                // shown in the bottom-left bars.
                if (!(Engine.OutputRegion.Intersects(regionLow) && item != _mainShipEntity)) {
                    continue;
                }

                if (item.Status.IsCloaked && faction != mainFaction) {
                    continue;
                }

                // Same overdraw banding as the player's hull bar, on an 80 px scale. At 30% the
                // width is 24, so red covers 0-20 and yellow 20-24.
                float healthWidth = (item.Status.HullStrength / item.ShipConfiguration.MaxHull).Clamp(0, 1) * 80;
                float healthWidthYellowCap = healthWidth.Min(40);
                float healthWidthRedCap = healthWidth.Min(20);

                if (item.Shields is not null) {
                    float fade = (item.Shields.CurrentShieldStrength / item.Shields.MaxShieldStrengthSpec).Clamp(0, 1);
                    // The shield bar sits 8 px above the 4 px health bar.
                    draw.DrawFilledRectangle(new RectangleF(regionLow.X, regionLow.Y - 8, 80, 6), new GorgonColor(GorgonColor.Black, 0.5f))
                        .DrawFilledRectangle(new RectangleF(regionLow.X, regionLow.Y - 8, 80 * fade, 6), GorgonColor.BluePure);
                }

                draw.DrawFilledRectangle(new RectangleF(regionLow.X, regionLow.Y, 80, 4), new GorgonColor(GorgonColor.Black, 0.5f))
                    .DrawFilledRectangle(new RectangleF(regionLow.X, regionLow.Y, healthWidth, 4), GorgonColor.GreenPure)
                    .DrawFilledRectangle(new RectangleF(regionLow.X, regionLow.Y, healthWidthYellowCap, 4), GorgonColor.YellowPure)
                    .DrawFilledRectangle(new RectangleF(regionLow.X, regionLow.Y, healthWidthRedCap, 4), GorgonColor.RedPure);
            }

            draw.End();
        }

        protected override void OnGuiRender(GuiCanvasComponent canvas, GorgonTexture2DView? scene, GorgonRenderTarget2DView output, IGorgon2DFluent renderer) {
            // Rebuilds the stencil when the output size no longer matches it.
            if (_regionSize.Width != _stencil.Width || _regionSize.Height != _stencil.Height) {
                _stencil.Dispose();
                CreateStencil();
            }

            if (_rtvInfo is null || _rtvInfo.Width != _regionSize.Width || _rtvInfo.Height != _regionSize.Height) {
                _rtvInfo = new(_regionSize.Width, _regionSize.Height, BufferFormat.R8G8B8A8_UNorm);
            }

            // Both rented targets are returned after the final blit; they share one description,
            // so the effect can write the second from the first.
            GorgonRenderTarget2DView rt = Engine!.RentRenderTarget(_rtvInfo, "My temp gui target 0");
            GorgonRenderTarget2DView rt2 = Engine!.RentRenderTarget(_rtvInfo, "My temp gui target 1");

            // Clearing first removes the previous frame's ellipse marks, so the new ellipse alone
            // defines the clip area.
            _stencil.ClearStencil();

            Engine!.SetRenderTarget(rt, _stencil);
            RenderGlowingGuiElements(renderer);

            // At high quality the GUI target is processed by the effect into rt2. The scene is
            // copied to the output, health bars go on top, and the processed GUI is added at half
            // intensity with additive blending.
            if (Engine.DisplayQuality == Quality.High) {
                _fx.Render(rt.GetShaderResourceView(), rt2);
                Engine!.Blit(scene!, output);
                DrawHealthBars(output, renderer);
                Engine!.Blit(rt2.GetShaderResourceView(), output, new GorgonColor(GorgonColor.White, 0.5f), BlendModes.AdditiveBlend);
            } else {
                DrawHealthBars(output, renderer);
            }

            // The sharp GUI is blended over everything drawn so far using the reverse normal
            // blend.
            Engine!.Blit(rt.GetShaderResourceView(), output, blendMode: BlendModes.NormalReverse);
            Engine!.ReturnRenderTarget(rt2);
            Engine!.ReturnRenderTarget(rt);
            // Rebinding the output with no stencil lets the pause label draw anywhere.
            Engine!.SetRenderTarget(output);

            IGorgon2DDrawingFluent draw = renderer.Begin();

            // A time scale of exactly 0 shows "Paused" in the screen centre, rotated -25 degrees.
            if (Gorgon.Timing.GorgonTiming.TimeScale.Equals(0)) {
                _textSprite.Text = "Paused";
                _textSprite.Position = new Vector2(Engine.OutputRegion.Width * 0.5f, Engine!.OutputRegion.Height * 0.5f);
                draw.DrawTextSprite(_textSprite);
            }

            draw.End();
        }

        /// <summary>
        /// Assumes the map has a human-controlled ship with an engine code component; later frames
        /// read both without null checks.
        /// </summary>
        protected override void OnInitialize() {
            _mainShipEntity = CurrentMap!.Ships.FirstOrDefault(item => item.ShipConfiguration.IsHuman)!;
            _shipEngine = _mainShipEntity.GetCode<EngineComponent>()!;

            // Stencil state used to mark the area covered by the radar background ellipse.
            var drawStencil = new GorgonDepthStencilStateBuilder().ResetTo(GorgonDepthStencilState.Default)
                                                                 .StencilEnabled()
                                                                 .StencilOperation(StencilFace.Front, StencilOperation.Replace, StencilOperation.Keep, StencilOperation.Keep)
                                                                 .StencilComparison(StencilFace.Front, Comparison.Always)
                                                                 .Build();
            // Stencil state that uses a Less comparison against the marked stencil values, so
            // radar drawing only lands where the ellipse marked the buffer.
            var readStencil = new GorgonDepthStencilStateBuilder().ResetTo(GorgonDepthStencilState.Default)
                                                                 .StencilEnabled()
                                                                 .StencilOperation(StencilFace.Front, StencilOperation.Keep, StencilOperation.Zero, StencilOperation.Keep)
                                                                 .StencilComparison(StencilFace.Front, Comparison.Less)
                                                                 .Build();

            // Starts from premultiplied alpha-overwrite blending and writes reference value 1 into
            // the stencil.
            _modStencilDraw = new Gorgon2DBatchStateBuilder().Clear()
                                                             .ResetTo(Gorgon2DBatchState.PremultipliedBlendAlphaOverwrite)
                                                             .DepthStencilState(drawStencil)
                                                             .StencilReferenceValue(1)
                                                             .Build();

            _modStencilRead = new Gorgon2DBatchStateBuilder().Clear()
                                                             .DepthStencilState(readStencil)
                                                             .Build();

            _regionSize = new(Engine!.OutputRegion.Width, Engine.OutputRegion.Height);

            CreateStencil();

            // Subscribed only after the stencil exists, so the resize handlers always have a
            // buffer to replace.
            Engine.WindowResizing += Engine_WindowResizing;
            Engine.WindowResized += Engine_WindowResized;

            // Its 480x480 view size is overwritten every frame with the radar size. The centred
            // anchor makes the followed position project to the middle of the view.
            _camera = MapObjectFactory.CreateCamera(new CameraData {
                Name = "Custom Camera",
                IsEnabled = true,
                ViewSize = new(480, 480),
                Transform = {
                    Anchor = new(0.5f, 0.5f)
                }
            });

            // The cloned instance is the one disposed in OnShutdown.
            _fx = (BloomEffect)Resources.ShaderCache.FindEffect<BloomEffect>(Quality.High, "SpacePewPew.Effects.GlowEffect")?.Clone()!;

            _radarIconTexture = Resources.TextureCache.FindTexture("/Images/ships_0.dds")?.GetShaderResourceView()!;
            // The 7x12 texel region is stretched to 8x12 with point filtering. The centred anchor
            // makes Angle rotate the icon about its middle.
            _shipIcon = new GorgonSprite {
                Anchor = new Vector2(0.5f),
                Size = new Size2F(8, 12),
                Texture = _radarIconTexture,
                TextureRegion = _radarIconTexture.ToTexel(new Rectangle(201, 126, 7, 12)),
                TextureSampler = GorgonSamplerState.PointFiltering
            };

            _font = FontFactory.GetFont(new GorgonFontInfo("Tnr 96pt Bold", 96f, FontHeightMode.Points) {
                FontStyle = FontStyle.Bold,
                OutlineColor1 = GorgonColor.Black,
                OutlineColor2 = GorgonColor.Black,
                OutlineSize = 3,
                TextureWidth = 1024,
                TextureHeight = 1024
            });

            // Outlined, centred and anchored at its middle, so the pause text is centred on its
            // position and rotated about its own centre.
            _textSprite = new GorgonTextSprite(_font) {
                Color = GorgonColor.OrangeRed,
                Alignment = Gorgon.UI.Alignment.Center,
                DrawMode = TextDrawMode.OutlinedGlyphs,
                Angle = -25,
                Anchor = new Vector2(0.5f)
            };
        }

        /// <summary>
        /// Returns the cached texture and disposes the cloned effect. It detaches the resize
        /// handlers only if an engine is present and disposes the stencil through the same exchange
        /// used on resize.
        /// </summary>
        protected override void OnShutdown() {
            Resources.TextureCache.ReturnTexture(_radarIconTexture?.Texture);

            _fx?.Dispose();

            if (Engine is not null) {
                Engine.WindowResizing -= Engine_WindowResizing;
                Engine.WindowResized -= Engine_WindowResized;
            }

            Interlocked.Exchange(ref _stencil, null)?.Dispose();
        }

        public GuiTest(Entity parent, CodeBehindData data)
            : base(parent, data) {
        }
    }
}
