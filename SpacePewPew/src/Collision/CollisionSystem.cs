using Gorgon.Core;
using Gorgon.Graphics;
using Gorgon.Math;
using Gorgon.Memory;
using Gorgon.Renderers;
using SpacePewPew.Components;
using SpacePewPew.Entities;
using System.Numerics;

namespace SpacePewPew.Collision;

/// <summary>
/// A collision system that handles the physical collision of entities in the game.
/// <para>This object does NOT adjust positions of the entities in this collision, it only reports that a collision occurred between the 2.</para>
/// </summary>
public class CollisionSystem
{
    // Collision resolution results for each frame
    private readonly List<(Entity colliderEntity, Entity collideeEntity, Vector2 minSeparationVector)> _result = new ();

    // Limits the number of threads used by the parallel narrow phase.
    private readonly ParallelOptions _parallelOpts = new ()
    {
        MaxDegreeOfParallelism = Math.Min(Math.Max(Environment.ProcessorCount / 2, 2), 16)
    };


    /// <summary>
    /// thread sync for the results bit.
    /// </summary>
    private readonly object _sync = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="CollisionSystem"/> class.
    /// </summary>
    internal CollisionSystem()
    {
    }
    
    /// <summary>
    /// Transform a <see cref="Vector2"/> point with a <see cref="Vector2"/> local space scale, a world space rotation, and a world space translation.
    /// </summary>
    /// <param name="vertexPoint">The <see cref="Vector2"/> to transform.</param>
    /// <param name="size">The size of the entity owning the vertex.</param>
    /// <param name="anchor">The anchor for the entity owning the vertex.</param>
    /// <param name="position">The world space translation to apply.</param>
    /// <param name="sin">The <see cref="float"/> sin of the rotation.</param>
    /// <param name="cos">The <see cref="float"/> cosine of the rotation.</param>
    /// <param name="scale">The local scale to apply to the <paramref name="vertexPoint"/>.</param>
    /// <param name="viewSize">This is the view size. This must be square.</param>
    /// <remarks>
    /// This version of the <see cref="TransformPoint(Vector2, Vector2, Vector2, Vector2, float, float, Vector2, Vector2)"/> method has the Y axis inverted because the Y axis in many modern graphics
    /// APIs (such as DirectX, which Gorgon uses, and WGPU (soon to be WebGPU)) has the top as Y0 and the bottom is Y1. We've devised a way to get around this annoyance
    /// without incurring a performance penalty by doing this.
    /// </remarks>
    private static Vector2 TransformPoint(Vector2 vertexPoint, Vector2 size, Vector2 anchor, Vector2 position, float sin, float cos, Vector2 scale, Vector2 viewSize)
    {
        // The vertex is flipped on Y and then offset by the anchor, then scaled, then rotated,
        // then converted to clip space, and only then translated. The position is therefore
        // already in clip units and is never divided by the half width.
        Vector2 result = default;

        // The anchor is a fraction of the size. For example, anchor (0.5, 0.5) on a 32x32 shape
        // puts the pivot at (16, 16).
        var anchorOffset = new Vector2(anchor.X * size.X, anchor.Y * size.Y);

        // Y is mirrored against the shape height, so a vertex at Y 0 lands at Y equal to size.Y.
        // This moves the shape's top-down Y values into the Y-up space that positions use.
        vertexPoint.Y = -vertexPoint.Y + size.Y;
        vertexPoint.X -= anchorOffset.X;
        vertexPoint.Y -= anchorOffset.Y;
        vertexPoint.X *= scale.X;
        vertexPoint.Y *= scale.Y;

        result.X = (vertexPoint.X * cos) - (vertexPoint.Y * sin);
        result.Y = (vertexPoint.X * sin) + (vertexPoint.Y * cos);

        // Both axes are divided by half the view width, which is why the view must be square. On
        // an 800 wide view, a vertex at X 400 becomes 1.0.
        var halfWidth = viewSize.X * 0.5f;
        result.X /= halfWidth; // Direct conversion to clip space, no aspect divide!
        result.Y /= halfWidth;
        result.X += position.X;
        result.Y += position.Y;

        return result;
    }

    /// <summary>
    /// Gathers a list of spatially hashed entities that are within overlapping broad phase bounds.
    /// </summary>
    /// <param name="entities">List of entities to scan.</param>
    /// <returns>List of entity pairs that are in the vicinity of each other..</returns>
    private (CollisionComponent, CollisionComponent)[] GatherBroadPhaseEntities(IReadOnlyList<IAabbEntity> entities, out int count)
    {
        // The starting guess of two pairs per entity is only a rental size. The loop below grows
        // the array whenever the pairs outnumber it.
        var result = GorgonArrayPool<(CollisionComponent, CollisionComponent)>.SharedTiny.Rent(entities.Count * 2);

        count = 0;
        
        for (var i = 0; i < entities.Count; ++i)
        {
            IAabbEntity collider = entities[i];

            if ((!collider.Collider.IsActive) || (!collider.IsEnabled))
            {
                continue;
            }

            // The inner loop starts at 0, not i + 1, so every overlapping pair is reported twice,
            // once in each order. Callers get a result for each entity as the collider.
            for (var j = 0; j < entities.Count; ++j)
            {
                IAabbEntity collidee = entities[j];

                if ((ReferenceEquals(collider, collidee)) || (!collidee.Collider.IsActive) || (!collidee.IsEnabled))
                {
                    continue;
                }

                // Broad phase does not actually have any physical result other than the AABBs intersect.
                if (!collider.Aabb.Bounds.Intersects(collidee.Aabb.Bounds))
                {
                    continue;
                }

                // The array is grown before the ignore checks, so a pair that is then skipped can
                // still cause one extra resize. The pool may hand back an array bigger than asked
                // for, so the growth is at least double.
                if (count >= result.Length)
                {
                    (CollisionComponent, CollisionComponent)[] newResult = GorgonArrayPool<(CollisionComponent, CollisionComponent)>.SharedTiny.Rent(count * 2);
                    Array.Copy(result, newResult, count);
                    GorgonArrayPool<(CollisionComponent, CollisionComponent)>.SharedTiny.Return(result, false);
                    result = newResult;
                }

                // Ignore collisions with the ignored types.
                if ((collider.Collider.IgnoreCollisionsWith.Count > 0) && (collider.Collider.IgnoreCollisionsWith.Any(item => item == collidee.GetType())))
                {
                    continue;
                }

                if (collidee.Collider.IgnoreCollisionsWith.Count > 0)
                {
                    if (collidee.Collider.IgnoreCollisionsWith.Any(item => item == collider.GetType()))
                    {
                        continue;
                    }
                }

                // Only the components are stored. Narrow phase reads the entity back through
                // CollisionComponent.Entity.
                result[count++] = new(collider.Collider, collidee.Collider);
            }
        }

        return result;
    }

    /// <summary>
    /// Performs the Separation of Axis test between 2 polygons.
    /// </summary>
    /// <param name="poly0">First polygon to test collision.</param>
    /// <param name="poly1">Second polygon to test collision.</param>                                                          
    /// <param name="poly0Location">Location to use for the first polygon.</param>                                             
    /// <param name="poly1Location">Location to use for the second polygon.</param>      
    /// <returns>True if the polygons intersect, false if they don't. Also the smallest separation vector needed to move 1 of the polygons away from the other.</returns>
    private static (bool intersects, Vector2 vector) Sat(CollisionPolygon poly0, CollisionPolygon poly1, Vector2 poly0Location, Vector2 poly1Location)
    {
        // The edges of both polygons are tested as axes. A single axis with no overlap proves the
        // shapes are apart, and the loop breaks at that point.
        int edgeCount = poly0.Edges.Count + poly1.Edges.Count;
        var intersects = true;
        var overlap = float.MaxValue;
        Vector2 result = Vector2.Zero;

        for (var i = 0; i < edgeCount; ++i)
        {
            float a1 = float.MaxValue;
            float a2 = float.MinValue;
            float b1 = float.MaxValue;
            float b2 = float.MinValue;

            Vector2 normal;

            if (i < poly0.Edges.Count)
            {
                normal = poly0.Edges[i].normal;
            }
            else
            {
                normal = poly1.Edges[i - poly0.Edges.Count].normal;
            }

            // Get the projection for the first polygon.
            for (var vertex0 = 0; vertex0 < poly0.Vertices.Count; ++vertex0)
            {
                float projected = Vector2.Dot(poly0.Vertices[vertex0], normal);
                a2 = projected.Max(a2);
                a1 = projected.Min(a1);
            }

            // Get the projection for the second polygon.
            for (var vertex1 = 0; vertex1 < poly1.Vertices.Count; ++vertex1)
            {
                float projected = Vector2.Dot(poly1.Vertices[vertex1], normal);
                b2 = projected.Max(b2);
                b1 = projected.Min(b1);
            }

            // Ensure that the 2 projections overlap.
            if ((((a1 < b2) && (a1 >= b1)) || ((b1 < a2) && (b1 >= a1))))
            {
                // Calculate how far they overlap.
                float distance = a2.Min(b2) - a1.Max(b1);

                // Check for containment of one or the other.
                if (((a1 >= b1) && (a2 <= b2)) || ((b1 >= a1) && (b2 <= a2)))
                {
                    // When one projection lies inside the other, the distance to the nearer end is
                    // added so the push takes the containing shape out past that end. The normal
                    // is flipped when the minimum end is the nearer one.
                    float maxDistance = (a2 - b2).Abs();
                    float minDistance = (a1 - b1).Abs();

                    if (maxDistance > minDistance)
                    {
                        normal = Vector2.Negate(normal);

                        distance += minDistance;
                    }
                    else
                    {
                        distance += maxDistance;
                    }
                }

                if (distance < overlap)
                {
                    overlap = distance;
                    result = normal;
                }
            }
            else
            {
                intersects = false;
                break;
            }
        }

        // The vector is turned to point from the second polygon to the first, so it moves the
        // first one out of the second.
        if (Vector2.Dot(poly0Location - poly1Location, result) < 0)
        {
            result = Vector2.Negate(result);
        }

        // If the shapes are apart, overlap can still be float.MaxValue and result can be zero or a
        // partial normal. Only trust the vector when intersects is true.
        return (intersects, result * overlap);
    }

    /// <summary>
    /// Transforms a polygon based on scale, angle, and position.
    /// </summary>
    /// <param name="collider">The collider to transform the shape from.</param>
    /// <param name="colliderPolys">Collision polygons to hold the transformed vertices.</param>
    /// <param name="viewSize">The current rendering size.</param>
    private static void TransformPoly(CollisionComponent collider, CollisionPolygon[] colliderPolys, Vector2 viewSize)
    {
        float angleRad = collider.Entity.Transform.Angle.ToRadians();
        float sin = angleRad.FastSin();
        float cos = angleRad.FastCos();
        Vector2 anchor = collider.Entity.Transform.Anchor;
        Vector2 position = collider.Entity.Transform.Position.ToVector2();
        Vector2 scale = collider.Entity.Transform.Scale;
        
        for (var i = 0; i < collider.Shape.Count; ++i)
        {
            CollisionPolygon sourcePoly = collider.Shape[i];
            CollisionPolygon outPoly;
            
            // Slots in a pooled array may be null or may still hold polygons from earlier rentals.
            // Those are cleared and reused so no new polygon is allocated each frame.
            if (colliderPolys[i] is null)
            {
                colliderPolys[i] = outPoly = new CollisionPolygon();
            }
            else
            {
                outPoly = colliderPolys[i];
                outPoly.Clear();
            }

            for (var j = 0; j < sourcePoly.Vertices.Count; ++j)
            {
                outPoly.AddVertex(TransformPoint(sourcePoly.Vertices[j], collider.Size, anchor, position, sin, cos, scale, viewSize));
            }

            // The edges must be rebuilt after the vertices change, or Sat would test normals from
            // the previous transform.
            outPoly.UpdateEdges();
        }
    }

    /// <summary>
    /// Draw a debug representation of the collision shape.
    /// </summary>
    /// <param name="renderer">Renderer to use for drawing the debug information.</param>
    /// <param name="entity">Entity to draw.</param>
    /// <param name="currentCamera">Current rendering camera.</param>
    public static void DrawDebug(Gorgon2D renderer, Entity entity, Camera currentCamera)
    {
        if (entity is not IAabbEntity aabbEntity || entity.IsEnabled == false)
        {
            return;
        }

        renderer.Begin();
        renderer.DrawRectangle(aabbEntity.Aabb.Bounds, GorgonColor.PurplePure);

        if (entity.Collider != null)
        {
            // The rented array can be longer than Shape.Count. Only the first Shape.Count slots
            // are filled and read.
            CollisionPolygon[] rotatedPoly = GorgonArrayPool<CollisionPolygon>.SharedTiny.Rent(entity.Collider.Shape.Count);
            TransformPoly(entity.Collider, rotatedPoly, currentCamera.ViewSize.ToVector2());

            for (var i = 0; i < entity.Collider.Shape.Count; ++i)
            {
                CollisionPolygon p = rotatedPoly[i];

                for (var j = 0; j < p.Vertices.Count; ++j)
                {
                    // This wraps around so the last vertex joins the first and the outline is
                    // closed.
                    int next = j == p.Vertices.Count - 1 ? 0 : j + 1;
                    Vector2 start = currentCamera.Project(p.Vertices[j].ToVector3(0), entity.Transform.Parallax).ToVector2();
                    Vector2 end = currentCamera.Project(p.Vertices[next].ToVector3(0), entity.Transform.Parallax).ToVector2();


                    renderer.DrawLine(start.X, start.Y, end.X, end.Y, GorgonColor.White);
                }

                for (var j = 0; j < p.Edges.Count; ++j)
                {
                    (Vector2 edge, Vector2 normal) = p.Edges[j];
                    Vector2 start = currentCamera.Project(p.Vertices[j].ToVector3(0), entity.Transform.Parallax).ToVector2();
                    // The edge runs in clip units. X is scaled by the view width divided by the
                    // aspect ratio, and Y by the height, to bring it to screen units so the normal
                    // is drawn from the edge midpoint.
                    Vector2 mod = new Vector2(edge.X * currentCamera.ViewSize.Width * (1.0f / currentCamera.AspectRatio), edge.Y * currentCamera.ViewSize.Height);

                    renderer.DrawLine(start.X + (mod.X * 0.5f),
                                      start.Y + (mod.Y * 0.5f),
                                      start.X + (mod.X * 0.5f) + (normal.X * 16),
                                      start.Y + (mod.Y * 0.5f) + (normal.Y * 16),
                                      GorgonColor.GreenPure);
                }
            }
            GorgonArrayPool<CollisionPolygon>.SharedTiny.Return(rotatedPoly, false);
        }
        renderer.End();
    }

    /// <summary>
    /// Performs collision resolution and reporting to the entity itself.
    /// </summary>
    /// <param name="entities">Entities to process.</param>
    /// <param name="renderSize">Current render size.</param>
    /// <param name="broadPhaseOnly">True to only use the broadphase collision, false to include narrowphase collision as well.</param>
    /// <returns>The pairs of colliding entities, and the minimum separation vector for each pair.</returns>
    public IReadOnlyList<(Entity colliderEntity, Entity collideeEntity, Vector2 minSeparationVector)> Scan(IReadOnlyList<IAabbEntity> entities,
                                                                                                           Vector2 renderSize,
                                                                                                           bool broadPhaseOnly)
    {
        // The same list is cleared and returned each call. Callers must finish with it before the
        // next Scan.
        _result.Clear(); // Don't reallocate.
        (CollisionComponent, CollisionComponent)[] broadPhase = GatherBroadPhaseEntities(entities, out int count);

        if (count == 0)
        {
            GorgonArrayPool<(CollisionComponent, CollisionComponent)>.SharedTiny.Return(broadPhase, false);
            // An empty array is returned here instead of _result. Either way the caller sees no
            // pairs.
            return Array.Empty<(Entity colliderEntity, Entity collideeEntity, Vector2 minSeparationVector)>();
        }

        if (broadPhaseOnly)
        {
            // "Convert" colliders and entities to their respective counterparts.
            for (var i = 0; i < count; ++i)
            {
                (CollisionComponent collider, CollisionComponent collidee) = broadPhase[i];
                _result.Add((collider.Entity, collidee.Entity, Vector2.Zero));
            }

            GorgonArrayPool<(CollisionComponent, CollisionComponent)>.SharedTiny.Return(broadPhase, false);
            return _result;
        }

        // Parallel for an insane amount of entities.
        if (count > 128)
        {
            // The parallel loop only begins above 128 broad phase pairs, since below that the
            // per-thread setup outweighs the work. Each thread fills its own list, and these are
            // merged under _sync in LocalResult.
            Parallel.For(0, count, _parallelOpts, LocalInit, LocalBody, LocalResult);
        }
        else
        {
            for (var i = 0; i < count; ++i)
            {
                // When run serially, the body writes straight into _result, so no lock or merge
                // step is needed.
                LocalBody(i, null, _result);
            }
        }

        GorgonArrayPool<(CollisionComponent, CollisionComponent)>.SharedTiny.Return(broadPhase, false);
        return _result;

        // Create the local work list for a thread.
        List<(Entity colliderEntity, Entity collideeEntity, Vector2 minSeparationVector)> LocalInit() => new();

        // Narrow the focus to just the entities that we need.
        List<(Entity colliderEntity, Entity collideeEntity, Vector2 minSeparationVector)> LocalBody(int i, ParallelLoopState? loopState, List<(Entity colliderEntity, Entity collideeEntity, Vector2 minSeparationVector)> localList)
        {
            (CollisionComponent collider, CollisionComponent collidee) = broadPhase[i];

            CollisionPolygon[] colliderPolys = GorgonArrayPool<CollisionPolygon>.SharedTiny.Rent(collider.Shape.Count);
            CollisionPolygon[] collideePolys = GorgonArrayPool<CollisionPolygon>.SharedTiny.Rent(collidee.Shape.Count);

            // These are world positions, passed to Sat only to pick the sign of the separation
            // vector.
            Vector2 colliderPos = collider.Entity.Transform.Position.ToVector2();
            Vector2 collideePos = collidee.Entity.Transform.Position.ToVector2();

            TransformPoly(collider, colliderPolys, renderSize);
            TransformPoly(collidee, collideePolys, renderSize);

            // Compute the SAT over all of the shapes in the collision component.
            for (var k = 0; k < collider.Shape.Count; ++k)
            {
                for (var l = 0; l < collidee.Shape.Count; ++l)
                {
                    CollisionPolygon colliderPoly = colliderPolys[k];
                    CollisionPolygon collideePoly = collideePolys[l];

                    // Every shape pair that intersects adds its own entry, so one pair of entities
                    // can show up several times in the results.
                    if (ReferenceEquals(colliderPoly, collideePoly))
                    {
                        continue;
                    }

                    (bool intersects, Vector2 vector) result = Sat(colliderPoly, collideePoly, colliderPos, collideePos);

                    if (result.intersects)
                    {
                        localList.Add((collider.Entity, collidee.Entity, result.vector));
                    }
                }
            }

            // The arrays go back to the pool at the end of each pair. Nothing keeps the
            // transformed polygons between pairs.
            GorgonArrayPool<CollisionPolygon>.SharedTiny.Return(collideePolys, false);
            GorgonArrayPool<CollisionPolygon>.SharedTiny.Return(colliderPolys, false);

            return localList;
        }

        // Push local work into result set.
        void LocalResult(List<(Entity colliderEntity, Entity collideeEntity, Vector2 minSeparationVector)> localList)
        {
            lock (_sync)
            {
                _result.AddRange(localList);
            }
        }
    }
}
