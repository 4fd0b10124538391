// Part of the stand-in for the graphics library: the texture cache. It keeps every texture until Clear.
using System.Collections;

namespace Gorgon.Graphics.Core;

public sealed class GorgonTextureCache<T> : IEnumerable<T>, IDisposable
    where T : GorgonTexture2D
{
    // The cached textures, by name.
    private readonly Dictionary<string, T> _textures = new(StringComparer.OrdinalIgnoreCase);

    public T? FindTexture(string name)
    {
        lock (_textures)
        {
            return _textures.TryGetValue(name, out T? texture) ? texture : null;
        }
    }

    // Finds the texture or loads and adds it; loads run one at a time so a file is never loaded twice.
    internal T GetOrAdd(string name, Func<T> load)
    {
        lock (_textures)
        {
            T? texture = FindTexture(name);
            if (texture is null)
            {
                AddTexture(texture = load());
            }

            return texture;
        }
    }

    public void AddTexture(T texture)
    {
        lock (_textures)
        {
            _textures[texture.Name] = texture;
        }
    }

    // A returned texture stays cached: only Clear releases textures.
    public void ReturnTexture(T? texture)
    {
    }

    public void Clear()
    {
        lock (_textures)
        {
            foreach (T texture in _textures.Values)
            {
                texture.Dispose();
            }

            _textures.Clear();
        }
    }

    public void Dispose() => Clear();

    public IEnumerator<T> GetEnumerator()
    {
        lock (_textures)
        {
            return _textures.Values.ToList().GetEnumerator();
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public GorgonTextureCache(GorgonGraphics graphics)
    {
    }
}
