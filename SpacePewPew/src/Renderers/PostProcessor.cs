/*
 * Builds and runs post processing compositors, one for each pair of quality level and render queue
 * that has usable effects. Load turns a queue's ordered effect names into compositor passes for
 * every quality level; a camera gets its own internal queue built from a copy of its effect list.
 * Render looks up the pair and runs its passes from a source texture into an output. Unload only
 * clears passes, leaving the compositor stored but empty until Load refills it, while Dispose
 * clears and then disposes every compositor.
 */
using SpacePewPew.Effects;
using SpacePewPew.Mapping.Data;
using static SpacePewPew.PewPew;

namespace SpacePewPew.Renderers;

/// <summary>
/// Post processing rendering for render queues.
/// </summary>
class PostProcessor :
    IDisposable
{
    /// <summary>
    /// A key exists only when Load found at least one effect for that quality, though Unload may
    /// leave its compositor with no passes.
    /// </summary>
    private readonly Dictionary<(Quality, RenderQueue), Gorgon2DCompositor> _compositors = [];
    /// <summary>
    /// Internal queues created by Load(Camera), which replaces any earlier queue for the same
    /// camera.
    /// </summary>
    private readonly Dictionary<Entities.Camera, RenderQueue> _cameraQueues = [];
    private readonly IShaderEffectCache _shaders;
    /// <summary>
    /// Every value of Quality, so loading and unloading cover each quality level.
    /// </summary>
    private readonly static Quality[] _qualities = (Quality[])Enum.GetValues(typeof(Quality));
    private readonly Gorgon2D _renderer;

    public void Render(Quality quality, Entities.Camera camera, GorgonTexture2DView texture, GorgonRenderTarget2DView output)
    {
        // A camera never passed to Load has no queue, so its output is left untouched.
        if (!_cameraQueues.TryGetValue(camera, out RenderQueue queue))
        {
            return;
        }

        Render(quality, queue, texture, output);
    }

    public void Render(Quality quality, RenderQueue queue, GorgonTexture2DView texture, GorgonRenderTarget2DView output)
    {
        // A missing pair, or a compositor emptied by Unload, means nothing is written to the
        // output.
        if ((!_compositors.TryGetValue((quality, queue), out var compositor)) || (compositor.Count == 0))
        {
            return;
        }

        compositor.Render(texture, output);
    }

    public void UnloadCameraQueues()
    {
        foreach (var queue in _cameraQueues)
        {
            Unload(queue.Value);
        }
    }

    public void Unload(Entities.Camera camera)
    {
        if ((!_cameraQueues.TryGetValue(camera, out RenderQueue queue))
            || (queue is null))
        {
            return;
        }

        Unload(queue);
    }

    public void UnloadRenderQueues()
    {
        foreach (var compositor in _compositors)
        {
            // Camera queues are skipped here because UnloadCameraQueues clears them.
            if (_cameraQueues.ContainsValue(compositor.Key.Item2))
            {
                continue;
            }

            // Clearing keeps the compositor in the dictionary, and its zero count makes Render
            // skip it.
            compositor.Value.Clear();
        }
    }

    public void Unload(RenderQueue queue)
    {
        if (queue is null)
        {
            return;
        }

        foreach (Quality quality in _qualities)
        {
            // A quality with no compositor is skipped, so later qualities are still cleared.
            if (!(_compositors.TryGetValue((quality, queue), out var compositor)))
            {
                continue;
            }

            compositor.Clear();
        }
    }

    public void Load(Entities.Camera camera)
    {
        // Loading the same camera again replaces its queue, so the old queue's compositors are
        // disposed and removed first.
        if (_cameraQueues.TryGetValue(camera, out RenderQueue oldQueue))
        {
            foreach (Quality quality in _qualities)
            {
                if (_compositors.TryGetValue((quality, oldQueue), out var oldCompositor))
                {
                    oldCompositor.Dispose();
                    _compositors.Remove((quality, oldQueue));
                }
            }
        }

        // The effect names are copied, so later changes to the camera's list only take effect
        // after another Load.
        RenderQueue queue = new(new RenderQueueData
        {
            Name = camera.Name + " Camera Internal Queue",
            PostProcessEffects = [.. camera.PostProcessEffects]
        });

        _cameraQueues[camera] = queue;

        Load(queue);
    }

    public void Load(RenderQueue queue)
    {
        foreach (Quality quality in _qualities)
        {
            Gorgon2DCompositor? compositor;

            // An existing compositor is reused; a new one is made only if the queue has effects.
            if (!_compositors.TryGetValue((quality, queue), out compositor))
            {
                if (queue.PostProcessEffects.Count == 0)
                {
                    continue;
                }

                compositor = new Gorgon2DCompositor(_renderer);
                compositor.InitialClearColor(GorgonColor.BlackTransparent)
                    .FinalClearColor(GorgonColor.BlackTransparent);
            }

            // A queue that has lost all its effects since the last Load has its compositor
            // disposed and its key removed.
            if (queue.PostProcessEffects.Count == 0)
            {
                compositor?.Dispose();
                _compositors.Remove((quality, queue));
            }
            else
            {
                // Earlier passes are removed so the passes are rebuilt in the queue's current
                // order.
                compositor.Clear();

                for (int i = 0; i < queue.PostProcessEffects.Count; ++i)
                {
                    var effect = queue.PostProcessEffects[i];

                    // A blank name is logged and skipped, but the index still counts: the names
                    // ["", "bloom"] give a single pass named "Pass_1_bloom".
                    if (string.IsNullOrWhiteSpace(effect))
                    {
                        GorgonApplication.Log.Print("ERROR: Effect at index {0}, in post processing list for queue '{1}' has no name.",
                            Gorgon.Diagnostics.LoggingLevel.Simple,
                            i,
                            queue.Name);
                        continue;
                    }

                    var postProcessEffect = _shaders.FindEffect<PewPewEffectCore>(quality, effect);

                    // Effects that cannot be a compositor pass, or are absent at this quality, are
                    // skipped.
                    if (postProcessEffect is not IGorgon2DCompositorEffect compPostProcessEffect)
                    {
                        GorgonApplication.Log.Print($"Effect '{effect}' for quality level {quality} was not found. This is OK since some effects are not available at specific quality levels.", Gorgon.Diagnostics.LoggingLevel.Intermediate);
                        continue;
                    }

                    compositor.EffectPass($"Pass_{i}_{effect}", compPostProcessEffect);
                    // Links the effect to its pass, and the next line copies the effect's enabled
                    // state onto that pass.
                    postProcessEffect.Pass = compositor[$"Pass_{i}_{effect}"];
                    postProcessEffect.Pass.Enabled = postProcessEffect.IsEnabled;
                }

                // No actual effects were added to the pass, so the compositor is dropped.
                if (compositor.Count == 0)
                {
                    compositor.Dispose();
                    _compositors.Remove((quality, queue));
                    continue;
                }

                // Adds a new compositor, or stores the reused one again under the same key.
                _compositors[(quality, queue)] = compositor;
            }
        }
    }

    public PostProcessor(Gorgon2D renderer, IShaderEffectCache shaders)
    {
        _shaders = shaders;
        _renderer = renderer;
    }

    #region IDisposable
    public void Dispose()
    {
        // Compositors are cleared, then disposed and removed.
        UnloadRenderQueues();
        UnloadCameraQueues();

        foreach (Gorgon2DCompositor compositor in _compositors.Values)
        {
            compositor.Dispose();
        }

        _compositors.Clear();
    }
    #endregion
}
