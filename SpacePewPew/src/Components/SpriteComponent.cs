using System.Collections.Generic;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using Gorgon.Graphics;
using Gorgon.Math;
using SharpDX;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;
using SpacePewPew.Effects;
using System.Numerics;
using Vector2 = System.Numerics.Vector2;

namespace SpacePewPew.Components;

/// <summary>
/// Sprite component whose data object is shared with its template source, so property setters write
/// straight into that data.
/// </summary>
public class SpriteComponent : Component, IComponentId
{
	private Size2 _originalSpriteSize = Size2.Zero;
	private Vector2 _scale = Vector2.One;

	/// <summary>
	/// The sprite used to render with.
	/// </summary>
	protected internal GorgonSprite Sprite;

	/// <summary>
	/// The data used to build the sprite component.
	/// </summary>
	protected SpriteComponentData SpriteData
	{
		get;
		set;
	}

	/// <summary>
	/// Property to return the resource name for the sprite.
	/// </summary>
	public string SpriteResourceName => SpriteData.SpriteResource;

	/// <summary>
	/// Property to return the rendering queues for the sprite.
	/// </summary>
	public IReadOnlyList<string> Queues => SpriteData.Queues;

	/// <summary>
	/// Property to set or return the blending mode used when rendering the sprite.
	/// </summary>
	public BlendModes BlendingMode
	{
		get => SpriteData.BlendMode;
		set => SpriteData.BlendMode = value;
	}

	/// <summary>
	/// Property to set or return whether to render the depth or not.
	/// </summary>
	/// <remarks>
	/// <para>
	/// If true, then this sprite will be rendered in order with other depth sprites.
	/// </para>
	/// <para>
	/// If false, then this sprite will be rendered over all depth sprites.
	/// </para>
	/// </remarks>
	public bool RenderDepth
	{
		get => SpriteData.RenderDepth;
		set => SpriteData.RenderDepth = value;
	}

	/// <summary>
	/// Property to set or return the size of the sprite.
	/// </summary>
	public Size2 Size
	{
		// A null Size in the data means the size of the sprite as loaded.
		get => SpriteData.Size ?? _originalSpriteSize;
		set => SpriteData.Size = value;
	}

	/// <summary>
	/// Property to set or return the rendering Z order for the sprite.
	/// </summary>
	/// <remarks>
	/// This value ranges from 0 to 63. Any value outside of that range will be clamped to those two numbers.
	/// </remarks>
	public int ZOrder
	{
		// Clamped on read as well, since the data can be assigned from a template without going
		// through the setter.
		get => SpriteData.ZOrder.Max(0).Min(63);
		set => SpriteData.ZOrder = value.Max(0).Min(63);
	}

	/// <summary>
	/// Property to set or return a color to tint the sprite with when rendering.
	/// </summary>
	public GorgonColor Tint
	{
		get => SpriteData.Tint;
		set => SpriteData.Tint = value;
	}

	/// <summary>
	/// Property to return an ID for the component.
	/// </summary>
	public ulong Id
	{
		get
		{
			// Depth maps Z in [0, 16384) to 24 bits, e.g. Z 8192 gives 0x7fffff; non-depth sprites
			// invert Z so the ordering runs the other way, and Z 0 gives 0xffffff.
			uint pos = ((uint)((RenderDepth ? Entity.Transform.Position.Z : 16384.0f - Entity.Transform.Position.Z) / 16384.0f * 0xffffff)) & 0xffffff;
			// The low 23 bits of the texture ID land in bits 35 to 57, between the blend bits and
			// the Z order bits, without overlapping either.
			ulong atlasID = ((ulong)Sprite.Texture.Texture.TextureID & 0x7fffff) << 35;
			// Sort key layout from high to low is Z order (6 bits), texture, blend mode, depth
			// flag at bit 30, then position (24 bits), so sorting groups by layer before texture.
			ulong result = ((ulong)ZOrder & 0x3f) << 58; // 6 bits
			result |= atlasID; // 23 bits
			// Blend mode must fit in 3 bits; a larger enum value would spill into the texture
			// bits.
			result |= ((ulong)BlendingMode) << 32; // 3 bits
			if (RenderDepth)
			{
				result |= (((ulong)1) << 30);
			}

			result |= pos;  // 24 bits

			return result;
		}
	}

	/// <summary>
	/// Property to set or return whether this component processes on the active entity or not.
	/// </summary>
	public bool IsActive
	{
		get => SpriteData.Active;
		set => SpriteData.Active = value;
	}

	/// <summary>
	/// Property to return the scaling of the sprite.
	/// </summary>
	public Vector2 Scale
	{
		get => _scale;
		set => _scale = value;
	}

	/// <summary>
	/// Property to return the texture used for the main rendering step.
	/// </summary>
	public SpriteTexture DiffuseTexture
	{
		get;
		protected set;
	}

	/// <summary>
	/// Property to return an instance of an effect used to shade the sprite.
	/// </summary>
	public PewPewEffectCore Shader
	{
		get;
		protected set;
	}

	/// <summary>
	/// Function to retrieve the shader for this sprite.
	/// </summary>
	/// <param name="shader">The shader name to look up.</param>
	/// <param name="resources">The resources containing the shader.</param>
	/// <returns>The shader if found, or <b>null</b>.</returns>
	/// <remarks>
	/// <para>
	/// Sprites that implement shaders will need to implement this particular method in order to have a shader applied when rendering.
	/// </para>
	/// </remarks>
	protected virtual PewPewEffectCore OnGetSpriteShader(string shader, IMapResources resources) => null;

	/// <summary>
	/// Function called when the shader needs to be updated after the sprite has been rendered.
	/// </summary>
	/// <param name="input">The input texture (from the previous render).</param>
	/// <param name="output">The current render target.</param>
	protected virtual void OnUpdateShader(GorgonTexture2DView input, GorgonRenderTarget2DView output)
	{
	}

	/// <summary>
	/// Function to update the shader for this sprite.
	/// </summary>
	/// <param name="input">The input texture (from the previous render).</param>
	/// <param name="output">The current render target.</param>
	internal void UpdateShader(GorgonTexture2DView input, GorgonRenderTarget2DView output)
	{
		if (Shader is null)
		{
			return;
		}

		OnUpdateShader(input, output);
	}

	/// <summary>
	/// Function to update the component from a sprite template.
	/// </summary>
	/// <param name="data">The template data to copy.</param>
	/// <param name="resources">The resources available to this sprite.</param>
	/// <exception cref="KeyNotFoundException">Thrown when the sprite resource was not loaded.</exception>
	internal void UpdateFromTemplate(SpriteComponentData data, IMapResources resources)
	{
		SpriteData.Active = data.Active;
		SpriteData.BlendMode = data.BlendMode;
		// The queues array is cloned so later edits to the template do not alter this component.
		SpriteData.Queues = (string[])data.Queues.Clone();
		SpriteData.RenderDepth = data.RenderDepth;
		SpriteData.SpriteResource = data.SpriteResource;
		SpriteData.Shader = data.Shader;
		SpriteData.Size = data.Size;
		SpriteData.Tint = data.Tint;
		SpriteData.ZOrder = data.ZOrder;

		GorgonSprite sprite;
		if (!string.IsNullOrWhiteSpace(data.SpriteResource))
		{
			sprite = resources.SpriteCache.FindSprite(data.SpriteResource);

			if (sprite is null)
			{
				throw new KeyNotFoundException($"The sprite resource '{data.SpriteResource}' was not loaded.");
			}			
		}
		else
		{
			sprite = new GorgonSprite
			{
				Size = (data.Size ?? Size2.Zero).ToSize2F()
			};
		}

		// Without a sprite resource, a blank sprite sized from the data is used, and a size of
		// zero when the data has none.
		_originalSpriteSize = sprite.Size.ToSize2();
		_scale = sprite.Scale;
		Sprite = new GorgonSprite(sprite)
		{
			Color = data.Tint,
			TextureSampler = GorgonSamplerState.Default
		};

		// DiffuseTexture already exists from the constructor, so only its region and array index
		// are refreshed here.
		DiffuseTexture.ArrayIndex = Sprite.TextureArrayIndex;
		DiffuseTexture.Region = Sprite.TextureRegion;

		// The shader is reloaded because the template may name a different shader.
		LoadShaderFromResources(resources);
	}

	/// <summary>
	/// Function to determine if the shader settings are equal.
	/// </summary>
	/// <param name="other">The other sprite to compare with.</param>
	/// <returns><b>true</b> if the shader settings are the same, <b>false</b> if not.</returns>
	protected virtual bool OnCompareShaderSettings(SpriteComponent other) => true;

	/// <summary>
	/// Function to determine if the sprite shader settings are equal.
	/// </summary>
	/// <param name="other">The other sprite to compare with.</param>
	/// <returns><b>true</b> if the shader settings are equal, <b>false</b> if they are not.</returns>
	internal bool ShaderSettingsEquals(SpriteComponent other)
	{
		if (other == this)
		{
			return true;
		}

		if (other is null)
		{
			return false;
		}

		// Two sprites with no shader count as equal; a shader on only one of them never does.
		if ((Shader is null) && (other.Shader is null))
		{
			return true;
		}

		if ((other.Shader is null) || (Shader is null))
		{
			return false;
		}

		return OnCompareShaderSettings(other);
	}

	/// <summary>
	/// Function to load the sprite shader from a resource.
	/// </summary>
	internal void LoadShaderFromResources(IMapResources resources)
	{
		// An empty or whitespace shader name clears any previous shader.
		if (string.IsNullOrWhiteSpace(SpriteData.Shader))
		{
			Shader = null;
			return;
		}

		Shader = OnGetSpriteShader(SpriteData.Shader, resources);
	}


	/// <summary>
	/// Function to create an instance of a sprite component.
	/// </summary>
	/// <param name="entity">The entity that owns the component.</param>
	/// <param name="data">The data used to initialize the component.</param>
	/// <param name="resources">The resources available to the sprite.</param>
	/// <returns>The new sprite component.</returns>
	internal static SpriteComponent Create(Entity entity, SpriteComponentData data, IMapResources resources)
	{
		// The shader is loaded after construction so that overrides of OnGetSpriteShader run on a
		// fully built instance.
		var sprite = new SpriteComponent(entity, data, resources);
		sprite.LoadShaderFromResources(resources);
		return sprite;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SpriteComponent"/> class.
	/// </summary>
	/// <param name="entity">The entity that owns this component.</param>
	/// <param name="data">The data used to initialize the component.</param>
	/// <param name="resources">The resources available to this sprite.</param>
	protected SpriteComponent(Entity entity, SpriteComponentData data, IMapResources resources)
		: base(entity)
	{
		GorgonSprite sprite;
		if (!string.IsNullOrWhiteSpace(data.SpriteResource))
		{
			sprite = resources.SpriteCache.FindSprite(data.SpriteResource);

			if (sprite is null)
			{
				throw new KeyNotFoundException($"The sprite resource '{data.SpriteResource}' was not loaded.");			
			}

		}
		else
		{
			sprite = new GorgonSprite
			{
				Size = (data.Size ?? Size2.Zero).ToSize2F(),
			};
		}

		// The data object is kept by reference, not copied.
		SpriteData = data;

		_originalSpriteSize = sprite.Size.ToSize2();
		_scale = sprite.Scale;
		Sprite = new GorgonSprite(sprite)
		{
			Color = data.Tint,
			TextureSampler = GorgonSamplerState.Default
		};

		DiffuseTexture = new SpriteTexture(new TextureData
		{
			ArrayIndex = Sprite.TextureArrayIndex,
			Region = Sprite.TextureRegion
		});
	}
}
