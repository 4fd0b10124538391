using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gorgon.Animation;
using Gorgon.Core;
using Gorgon.IO;

namespace SpacePewPew.Components;

/// <summary>
/// A cache containing animation objects
/// </summary>
internal class AnimationCache
	: IAnimationCache
{
	// The list of animations used by the map.
	private readonly Dictionary<string, IGorgonAnimation> _animations = new(StringComparer.OrdinalIgnoreCase);
	// The loader used to load animations.
	private readonly IGorgonContentLoader _loader;

	/// <summary>
	/// Function to return an animation by name.
	/// </summary>
	/// <param name="name">Name of the animation.</param>
	/// <returns>An instance of <see cref="IGorgonAnimation"/> if found, or <b>null</b> if not.</returns>
	public IGorgonAnimation FindAnimation(string name)
	{
		// Names are matched without regard to case, so differing casing finds the same animation.
		if (_animations.TryGetValue(name, out IGorgonAnimation animation))
		{
			return animation;
		}

		return null;
	}

	/// <summary>
	/// Function to dump an animation from the cache.
	/// </summary>
	/// <param name="name">The name of the animation to remove.</param>
	/// <remarks>
	/// This method will not remove the animation if it's in use.
	/// </remarks>
	public void Unload(string name)
	{
		// Textures used by the animation's texture tracks go back to the texture cache before the
		// entry is removed.
		if ((!_animations.TryGetValue(name, out IGorgonAnimation animation)) || (animation is null))
		{
			return;
		}

		foreach (var track in animation.Texture2DTracks.Values)
		{
			// Distinct ensures a texture shared by several key frames is returned once per track.
			foreach (var texture in track.KeyFrames.Select(item => item.Value.Texture).Where(item => item is not null).Distinct())
			{
				_loader.TextureCache.ReturnTexture(texture);
			}
		}

		_animations.Remove(name);
	}

	/// <summary>
	/// Function to retrieve an animation by name.
	/// </summary>
	/// <param name="name">Name of the animation.</param>
	/// <returns>The animation as a task.</returns>
	/// <remarks>
	/// If the animation was not found then it'll be loaded and placed within the cache.
	/// </remarks>
	public async Task<IGorgonAnimation> GetAnimationAsync(string name)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			throw new ArgumentEmptyException(nameof(name));
		}

		// A cached animation is returned without loading it again; a failed load throws and leaves
		// nothing cached.
		if (_animations.TryGetValue(name, out IGorgonAnimation animation))
		{
			return animation;
		}

		animation = await _loader.LoadAnimationAsync(name);
		_animations[name] = animation;

		return animation;
	}

	/// <summary>Returns an enumerator that iterates through the collection.</summary>
	/// <returns>An enumerator that can be used to iterate through the collection.</returns>
	public IEnumerator<IGorgonAnimation> GetEnumerator()
	{
		foreach (IGorgonAnimation animation in _animations.Values)
		{
			yield return animation;
		}
	}

	/// <summary>
	/// Function to clear this cache.
	/// </summary>
	public void Clear()
	{
		foreach (var texture2DTracks in _animations.Values.Select(item => item.Texture2DTracks.Values))
		{
			foreach (var track in texture2DTracks)
			{
				// Each animation returns its textures once for each track that uses them.
				foreach (var texture in track.KeyFrames.Select(item => item.Value.Texture).Where(item => item is not null).Distinct())
				{
					_loader.TextureCache.ReturnTexture(texture);
				}
			}
		}

		_animations.Clear();
	}

	/// <summary>Returns an enumerator that iterates through a collection.</summary>
	/// <returns>An <see cref="IEnumerator"/> object that can be used to iterate through the collection.</returns>
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	/// <summary>
	/// Initializes a new instance of the <see cref="AnimationCache"/> class.
	/// </summary>
	/// <param name="loader">The content loader used to load animations.</param>
	public AnimationCache(IGorgonContentLoader loader) => _loader = loader;
}
