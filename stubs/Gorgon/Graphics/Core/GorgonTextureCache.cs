// Part of the stand-in for the graphics library: the texture cache. It counts users but keeps every texture until Clear.
using System.Collections;

namespace Gorgon.Graphics.Core;

public sealed class GorgonTextureCache<T> : IEnumerable<T>, IDisposable
    where T : GorgonTexture2D
{
    // The cached textures and their user counts, by name.
    private readonly Dictionary<string, (T Texture, int Users)> _textures = new(StringComparer.OrdinalIgnoreCase);

    public T? FindTexture(string name)
    {
        lock (_textures)
        {
            if (!_textures.TryGetValue(name, out (T Texture, int Users) entry))
            {
                return null;
            }

            _textures[name] = (entry.Texture, entry.Users + 1);
            return entry.Texture;
        }
    }

    // Finds the texture (counting a user) or loads and adds it; loads run one at a time so a file is never loaded twice.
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
            _textures.TryGetValue(texture.Name, out (T Texture, int Users) entry);
            _textures[texture.Name] = (texture, entry.Users + 1);
        }
    }

    public void ReturnTexture(T? texture)
    {
        if (texture is null)
        {
            return;
        }

        lock (_textures)
        {
            if ((_textures.TryGetValue(texture.Name, out (T Texture, int Users) entry)) && (entry.Texture == texture))
            {
                _textures[texture.Name] = (texture, System.Math.Max(entry.Users - 1, 0));
            }
        }
    }

    public void Clear()
    {
        lock (_textures)
        {
            foreach ((T texture, _) in _textures.Values)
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
            return _textures.Values.Select(item => item.Texture).ToList().GetEnumerator();
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public GorgonTextureCache(GorgonGraphics graphics)
    {
    }
}
