using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gorgon.Core;
using Gorgon.Diagnostics;
using Gorgon.Graphics.Core;
using Gorgon.IO;
using Gorgon.Renderers;
using Gorgon.UI;

namespace SpacePewPew.Mapping.Resources;

/// <summary>
/// A cache for sprites.
/// </summary>
internal class SpriteCache
    : ISpriteCache
{

    #region Value Types.
    /// <summary>
    /// An entry for cache data.
    /// </summary>
    private class CacheEntry
    {
        #region Variables.
        // The number of users for this cache entry.
        private int _userCount;
        #endregion

        #region Properties.
        /// <summary>
        /// Property to return the name of the sprite.
        /// </summary>
        public string Name
        {
            get;
        }

        /// <summary>
        /// Property to return the cached sprite data.
        /// </summary>
        public GorgonSprite? Sprite
        {
            get;
            private set;
        }

        /// <summary>
        /// Property to return the number of users using this cache item.
        /// </summary>
        public int UserCount => _userCount;
        #endregion

        #region Methods.
        /// <summary>
        /// Function to add a user to this item.
        /// </summary>
        public void AddUser() => Interlocked.Increment(ref _userCount);

        /// <summary>
        /// Function to remove a user from this item.
        /// </summary>
        /// <returns>The number of users left after this one.</returns>
        public int RemoveUser()
        {
            // Extra returns would push the count below zero; it is clamped to zero so a later
            // AddUser starts from one.
            int count = Interlocked.Decrement(ref _userCount);
            if (count < 0)
            {
                Interlocked.Exchange(ref _userCount, 0);
                count = 0;
            }

            // At zero users the sprite reference is dropped, and lookups treat the entry as absent
            // from then on.
            if (count == 0)
            {
                Sprite = null;
            }

            return count;
        }
        #endregion

        #region Constructor.
        /// <summary>Initializes a new instance of the <see cref="CacheEntry"/> class.</summary>
        /// <param name="name">The name of the sprite being cached.</param>
        /// <param name="sprite">The sprite to cache.</param>
        public CacheEntry(string name, GorgonSprite sprite)
        {
            Name = name;
            Sprite = sprite;
        }
        #endregion
    }
    #endregion

    #region Variables.
    // The cached sprites.
    private readonly ConcurrentDictionary<string, CacheEntry> _sprites = new(StringComparer.OrdinalIgnoreCase);
    // The asset loader interface.
    private readonly IGorgonContentLoader _loader;
    #endregion

    #region Methods.
    /// <summary>
    /// Function to ask the cache to return a sprite that is no longer needed.
    /// </summary>
    /// <param name="sprite">The sprite to return.</param>
    public void Return(GorgonSprite? sprite)
    {
        if (sprite is null)
        {
            return;
        }

        // This is a linear scan by reference over all entries; a sprite not obtained from this
        // cache is ignored.
        CacheEntry? entry = _sprites.Values.FirstOrDefault(item => item.Sprite == sprite);
        if (entry is null)
        {
            return;
        }

        Return(entry.Name);
    }

    /// <summary>
    /// Function to ask the cache to return a sprite that is no longer needed.
    /// </summary>
    /// <param name="name">Name of the sprite to return.</param>
    public void Return(string name)
    {
        if (!_sprites.TryGetValue(name, out CacheEntry? entry) || entry is null)
        {
            return;
        }

        // The sprite is captured first because RemoveUser may null it, and its texture is still
        // needed below.
        GorgonSprite? sprite = entry.Sprite;

        // Example: three users, one return, leaves two; the entry stays and the texture is not
        // returned. The count left by this return is used, so two returns at once can't both
        // see zero.
        if (entry.RemoveUser() != 0)
        {
            GorgonApplication.Log.Print($"Sprite '{name}' has {entry.UserCount} users remaining. Will stay in cache.", LoggingLevel.Verbose);
            return;
        }

        GorgonApplication.Log.Print($"Sprite '{name}' removed from cache.", LoggingLevel.Verbose);

        var spinner = new SpinWait();

        // This may be called multiple times, so we have to lock.
        while (!_sprites.TryRemove(name, out _))
        {
            // Another caller may already have removed the key; the loop stops once it is gone
            // instead of spinning forever.
            if (!_sprites.ContainsKey(name))
            {
                break;
            }

            spinner.SpinOnce();
        }

        // Return the texture (we don't know if it's refcounted).
        if (sprite is not null)
        {
            // One texture return is made per removed sprite, matching the reference the sprite
            // held on it.
            _loader.TextureCache.ReturnTexture(sprite.Texture.Texture);
        }
    }

    /// <summary>
    /// Function to retrieve a <see cref="GorgonSprite"/> from the cache, or from the file system if not present in the cache.
    /// </summary>
    /// <param name="name">The path and file name of the file to retrieve.</param>
    /// <returns>A <see cref="GorgonSprite"/> containing the sprite data.</returns>
    public async Task<GorgonSprite> GetSpriteAsync(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentEmptyException(nameof(name));
        }

        if (_sprites.TryGetValue(name, out CacheEntry? entry))
        {
            // An entry whose sprite was cleared by the last return counts as missing and is
            // reloaded below.
            if (entry?.Sprite is not null)
            {
                GorgonApplication.Log.Print($"Sprite '{name}' was found in the cache with {entry.UserCount} users.", LoggingLevel.Verbose);
                entry.AddUser();
                return entry.Sprite!;
            }
        }

        // A stale entry with no sprite is removed first so the TryAdd below can succeed.
        if (entry is not null)
        {
            // This may be called multiple times, so we have to lock.
            var spinner = new SpinWait();
            while (!_sprites.TryRemove(name, out _))
            {
                if (!_sprites.ContainsKey(name))
                {
                    break;
                }

                spinner.SpinOnce();
            }
        }

        GorgonApplication.Log.Print($"Sprite '{name}' was not found in the cache... will load from file system.", LoggingLevel.Verbose);

        // Attempt to retrieve the data from a file.
        GorgonSprite result = await _loader.LoadSpriteAsync(name);
        entry = new CacheEntry(name, result);

        // A concurrent load of the same name can add first during the await; its entry is used,
        // and the texture loaded here goes back.
        if (!_sprites.TryAdd(name, entry))
        {
            _loader.TextureCache.ReturnTexture(result.Texture.Texture);
            entry = _sprites[name];
            result = entry.Sprite!;
        }

        entry.AddUser();
        GorgonApplication.Log.Print($"Sprite '{name}' now in the cache with {(_sprites[name].UserCount)} users.", LoggingLevel.Verbose);
        return result;
    }

    /// <summary>
    /// Function to add the sprite with the specified <paramref name="name"/>, or updates the sprite of the specified <paramref name="name"/> if it's already present in the cache.
    /// </summary>
    /// <param name="name">The path and file name for the object.</param>
    /// <param name="sprite">The sprite object to store or update.</param>
    /// <exception cref="ArgumentEmptyException">Thrown when the name is empty, or consists of whitespace.</exception>
    /// <exception cref="ArgumentNullException">Thrown when the <paramref name="sprite"/> parameter is <b>null</b>.</exception>
    public void AddOrUpdate(string name, GorgonSprite sprite)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentEmptyException(nameof(name));
        }

        if (sprite is null)
        {
            throw new ArgumentNullException(nameof(sprite));
        }

        // Names compare case-insensitively, so "/Sprites/A" and "/sprites/a" share one entry.
        _sprites.AddOrUpdate(name,
            newName =>
            {
                var newEntry = new CacheEntry(newName, sprite);
                newEntry.AddUser();
                GorgonApplication.Log.Print($"Sprite '{name}' now in the cache with {newEntry.UserCount} users.", LoggingLevel.Verbose);
                return newEntry;
            },
            (currentName, oldEntry) =>
            {
                // An entry emptied by its last return is replaced by a new one starting at one
                // user.
                if (oldEntry.Sprite is null)
                {
                    var newEntry = new CacheEntry(currentName, sprite);
                    newEntry.AddUser();
                    GorgonApplication.Log.Print($"Sprite '{name}' now in the cache with {newEntry.UserCount} users.", LoggingLevel.Verbose);
                    return newEntry;
                }

                GorgonApplication.Log.Print($"Sprite '{name}' already in cache, will update current cache entry.", LoggingLevel.Verbose);
              
                // Simply update the sprite values. Users currently using this sprite will update to the new sprite.
                oldEntry.Sprite.Texture = sprite.Texture;
                oldEntry.Sprite.Size = sprite.Size;
                oldEntry.Sprite.TextureRegion = sprite.TextureRegion;
                oldEntry.Sprite.Color = sprite.Color;
                return oldEntry;
            });
    }

    /// <summary>
    /// Function to find a sprite in the cache and return it if it exists.
    /// </summary>
    /// <param name="name">The name of the sprite to look for.</param>
    /// <returns>The sprite that was bound, or <b>null</b> if not found.</returns>
    public GorgonSprite? FindSprite(string name)
    {
        // A hit counts as a new user, so each found sprite needs a matching Return.
        if (_sprites.TryGetValue(name, out CacheEntry? entry))
        {
            if (entry?.Sprite is not null)
            {
                entry.AddUser();
                return entry.Sprite;
            }
        }

        return null;
    }

    /// <summary>
    /// Function to retrieve an enumerator that can iterate through the sprites in the cache.
    /// </summary>
    /// <returns>An enumerator of sprites.</returns>
    public IEnumerator<GorgonSprite> GetEnumerator()
    {
        // Entries whose sprite was released are skipped, so only live sprites are enumerated.
        foreach (CacheEntry entry in _sprites.Values)
        {
            if (entry.Sprite is not null)
            {
                yield return entry.Sprite;
            }
        }
    }

    /// <summary>
    /// Function to retrieve an enumerator that can iterate through the sprites in the cache.
    /// </summary>
    /// <returns>An enumerator of sprites.</returns>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Function to clear the cache of all used objects.
    /// </summary>
    public void Clear()
    {
        foreach (KeyValuePair<string, CacheEntry> sprite in _sprites)
        {
            if (sprite.Value.Sprite is not null)
            {
                // Every live sprite gives back its texture before the dictionary is emptied,
                // whatever its user count.
                _loader.TextureCache.ReturnTexture(sprite.Value.Sprite.Texture.Texture);
            }
        }

        _sprites.Clear();
    }
    #endregion

    #region Constructor.
    /// <summary>Initializes a new instance of the <see cref="SpriteCache"/> class.</summary>
    /// <param name="loader">The <see cref="IGorgonContentLoader"/> used to load sprites with.</param>
    public SpriteCache(IGorgonContentLoader loader) => _loader = loader;
    #endregion

}
