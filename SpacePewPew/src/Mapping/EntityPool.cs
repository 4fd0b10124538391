/*
 * Recycles entities of one type. Get pops a previously returned entity and renames it, or clones
 * the base entity when none are stored. Return resets the entity's name and transform before
 * storing it.
 */
using System.Numerics;
using SpacePewPew.Entities;

namespace SpacePewPew.Mapping;

/// <summary>
/// An object pool for entities
/// </summary>
/// <typeparam name="T">The type of entity.</typeparam>
internal class EntityPool<T>
    where T : Entity
{
    private readonly Stack<T> _available = new(256);

    public T Get(T baseEntity, string newName)
    {
        T result;

        if (_available.Count == 0)
        {
            // Cloning happens only when the pool is empty, so baseEntity is otherwise ignored.
            result = (T)baseEntity.Clone(newName);
        }
        else
        {
            result = _available.Pop();
            result.Name = newName;
        }

        return result;
    }

    public void Return(T entity)
    {
        // An entity returned twice is skipped, so Get never hands the same instance out twice.
        if (_available.Contains(entity))
        {
            return;
        }

        _available.Push(entity);
        entity.Name = string.Empty;
        entity.Transform.LocalPosition = Vector3.Zero;
        entity.Transform.LocalAngle = 0;
        entity.Transform.LocalParallax = 1;
        // The reset leaves a zero scale, so callers must set the transform again after Get.
        entity.Transform.LocalScale = Vector2.Zero;
    }

    public void Clear() => _available.Clear();
}
