using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SpacePewPew.Components;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;

namespace SpacePewPew.Renderers;

/// <summary>
/// Updates render queues for a map.
/// </summary>
internal static class RenderQueueUpdater
{
    /// <summary>
    /// Method to determine if the queue is found in a list of queue names.
    /// </summary>
    /// <param name="queueNames">The list of queue names.</param>
    /// <param name="queue">The queue to check.</param>
    /// <returns>
    /// <b>true</b> if the queue name is in the list, or <b>false</b> if not.
    /// </returns>
    private static bool IsInQueue(IReadOnlyList<string> queueNames, RenderQueue queue)
    {
        // Names match case-insensitively by ordinal comparison. One match is enough, so duplicate
        // names in the list change nothing.
        for (int i = 0; i < queueNames.Count; ++i)
        {
            if (string.Equals(queueNames[i], queue.Name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Function to filter the lights by queue.
    /// </summary>
    /// <param name="queue">The queue to filter for.</param>
    /// <param name="lights">The lights to populate the queue with.</param>
    private static void PopulateLights(RenderQueue queue, IReadOnlyList<Light> lights)
    {
        // The list is rebuilt on every call, so a light whose queue names no longer include this
        // queue drops out.
        queue.Lights.Clear();

        for (int j = 0; j < lights.Count; ++j)
        {
            Light light = lights[j];
            if (!IsInQueue(light.Queues, queue))
            {
                continue;
            }

            queue.Lights.Add(light);
        }
    }

    /// <summary>
    /// Function to fill a queue with sub layers to render.
    /// </summary>
    /// <param name="queue">The queue to populate.</param>
    /// <param name="layers">The layers to filter through.</param>
    private static void PopulateQueueLayerSubComponents(RenderQueue queue, IReadOnlyList<MapLayer> layers)
    {
        // Pooled arrays may be longer than requested. Only the first `count` entries are filled,
        // so the sort and the loop below stay within that range.
        int[] layerIndices = Gorgon.Memory.GorgonArrayPool<int>.SharedTiny.Rent(layers.Count);
        float[] layerDepths = Gorgon.Memory.GorgonArrayPool<float>.SharedTiny.Rent(layers.Count);

        queue.LayerRenderables.Clear();

        int count = 0;
        for (int idx = 0; idx < layers.Count; ++idx)
        {
            MapLayer layer = layers[idx];
            if (!IsInQueue(layer.Queues, queue))
            {
                continue;
            }

            // Z is the sort key. Array.Sort is ascending, so the lowest Z is queued first. For
            // example, Z values 5, -2, 0 give the order -2, 0, 5. Array.Sort is not stable, so
            // layers with equal Z may come out in either order.
            layerDepths[count] = layer.Transform.Position.Z;
            layerIndices[count++] = idx;
        }

        // Sort layers by Z.
        if (count > 1)
        {
            // Sorting the depths also reorders the indices, so each layer stays paired with its
            // depth.
            Array.Sort(layerDepths, layerIndices, 0, count);
        }

        for (int idx = 0; idx < count; ++idx)
        {
            MapLayer layer = layers[layerIndices[idx]];
            for (int i = 0; i < layer.SubLayers.Count; ++i)
            {
                // A layer's sub layers keep their own order; only whole layers are ordered by Z.
                queue.LayerRenderables.Add(layer.SubLayers[i]);
            }
        }

        Gorgon.Memory.GorgonArrayPool<float>.SharedTiny.Return(layerDepths);
        Gorgon.Memory.GorgonArrayPool<int>.SharedTiny.Return(layerIndices);
    }

    /// <summary>
    /// Function to populate a queue with the list of sprites in that queue.
    /// </summary>
    /// <param name="queue">The queue to populate.</param>
    /// <param name="depthQueue">The queu that stores the layer renderable data for depth only rendering.</param>
    /// <param name="sprites">The sprites to filter through.</param>
    private static void PopulateQueueSprites(RenderQueue queue, RenderQueue depthQueue, Span<SpriteComponent> sprites)
    {
        int[] spriteIndices = Gorgon.Memory.GorgonArrayPool<int>.SharedTiny.Rent(sprites.Length);
        ulong[] spriteIds = Gorgon.Memory.GorgonArrayPool<ulong>.SharedTiny.Rent(sprites.Length);

        // Only this queue's sprite list is cleared. The depth queue is cleared once in
        // UpdateQueues and gathers entries from every enabled queue. A depth sprite in two queues
        // is therefore added twice.
        queue.SpriteRenderables.Clear();

        int count = 0;
        for (int idx = 0; idx < sprites.Length; ++idx)
        {
            SpriteComponent sprite = sprites[idx];
            if (!IsInQueue(sprite.Queues, queue))
            {
                continue;
            }

            spriteIds[count] = sprite.Id;
            spriteIndices[count++] = idx;
        }

        // Sort sprites by ID.
        if (count > 1)
        {
            // Sorting by Id gives a draw order that depends only on Ids, not on the order of the
            // component span.
            Array.Sort(spriteIds, spriteIndices, 0, count);
        }

        for (int idx = 0; idx < count; ++idx)
        {
            SpriteComponent sprite = sprites[spriteIndices[idx]];

            queue.SpriteRenderables.Add(sprite);

            // Depth sprites still draw in the normal queue; they are also listed for the depth
            // pass.
            if (!sprite.RenderDepth)
            {
                continue;
            }

            depthQueue.SpriteRenderables.Add(sprite);
        }

        Gorgon.Memory.GorgonArrayPool<ulong>.SharedTiny.Return(spriteIds);
        Gorgon.Memory.GorgonArrayPool<int>.SharedTiny.Return(spriteIndices);
    }

    /// <summary>
    /// Method to determine if the render queues for the camera need updating.
    /// </summary>
    /// <param name="camera">The camera containing the names and the linked queues.</param>
    /// <param name="targetList">The list of linked queues to compare against.</param>
    /// <param name="renderQueues">The render queues available in the map.</param>
    /// <returns>
    /// <b>true</b> if the names need updating, or <b>false</b> if not.
    /// </returns>
    public static bool CameraRenderQueuesNeedUpdate(Camera camera, List<RenderQueueTarget> targetList, IReadOnlyList<RenderQueue> renderQueues)
    {
        int matches = 0;

        // With no targets, an update is needed only when the camera names at least one queue.
        if (targetList.Count == 0)
        {
            return camera.QueueNames.Count != 0;
        }

        // Even if the numbers match, we may have a situation where the render queue names changed.
        // So we need to ensure that these names still exist.
        for (int i = 0; i < camera.QueueNames.Count; ++i)
        {
            string name = camera.QueueNames[i];
            int j;

            for (j = 0; j < targetList.Count; ++j)
            {
                if (!string.Equals(name, targetList[j].Queue.Name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                matches++;
                break;
            }

            // A name that no target carries needs an update when the map has a queue by that name.
            // A name for a queue the map lacks is skipped by the relink anyway.
            if ((j == targetList.Count) && (renderQueues.Select(item => item.Name).Contains(name, StringComparer.OrdinalIgnoreCase)))
            {
                return true;
            }
        }

        // This counts camera names that match some target. For example, names {A, B} against
        // targets {A, C} give 1 match for 2 targets, so an update is needed.
        return matches != targetList.Count;
    }

    /// <summary>
    /// Function to populate the camera render queues.
    /// </summary>
    /// <param name="camera">The camera containing the queue names to search for and a list to populate.</param>
    /// <param name="renderQueues">A list of available render queues to populate the camera queue list with.</param>
    /// <remarks>
    /// <para>
    /// This will clear the camera's current render queue list and then copy the queues that match the names in the camera. If
    /// there are no names specified in the camera, then all the queues will be copied, and the names filled in.
    /// </para>
    /// </remarks>
    public static void LinkCameraRenderQueues(Camera camera, IReadOnlyList<RenderQueue> renderQueues)
    {
        var cameraQueues = new ObservableCollection<RenderQueue>();

        // Names that match no available queue are skipped. The result follows the camera's name
        // order, and the first queue with a matching name wins.
        if (camera.QueueNames.Count > 0)
        {
            for (int i = 0; i < camera.QueueNames.Count; ++i)
            {
                string queueName = camera.QueueNames[i];

                RenderQueue? renderQueue = renderQueues.FirstOrDefault(item => string.Equals(item.Name, queueName, StringComparison.OrdinalIgnoreCase));

                if (renderQueue is null)
                {
                    continue;
                }

                cameraQueues.Add(renderQueue);
            }
        }
        else
        {
            cameraQueues.AddRange(renderQueues);
            // The names are filled in here, so later calls take the by-name branch above.
            camera.QueueNames = cameraQueues.Select(item => item.Name).ToArray();
        }

        // A new collection replaces the old one, so the previous list is left untouched.
        camera.RenderQueues = cameraQueues;
    }

    /// <summary>
    /// Function to update a list of render queues with layers, renderables and lights from a map.
    /// </summary>
    /// <param name="map">The map to pull data from.</param>
    /// <param name="queues">The list of queues to update.</param>
    /// <param name="spriteComponents">A collection of sprite components from the component manager.</param>
    public static void UpdateQueues(Map map, IReadOnlyList<RenderQueueTarget> queues, Span<SpriteComponent> spriteComponents)
    {
        // The depth sprite list must be emptied before the loop, because PopulateQueueSprites
        // appends to it for every queue.
        map.DepthQueue.LayerRenderables.Clear();
        map.DepthQueue.SpriteRenderables.Clear();

        for (int queueIdx = 0; queueIdx < queues.Count; ++queueIdx)
        {
            RenderQueue queue = queues[queueIdx].Queue;

            // A disabled queue is not cleared, so it keeps whatever it held from its last fill.
            if (!queue.IsEnabled)
            {
                continue;
            }

            PopulateLights(queue, map.Lights);

            PopulateQueueLayerSubComponents(queue, map.Layers);

            PopulateQueueSprites(queue, map.DepthQueue, spriteComponents);
        }

        // This runs after the loop. Only layers that list the depth queue's own name are included.
        PopulateQueueLayerSubComponents(map.DepthQueue, map.Layers);
    }
}
