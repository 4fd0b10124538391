using System;
using System.Numerics;
using Gorgon.Diagnostics;
using Gorgon.Graphics;
using SharpDX;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Renderers;

namespace SpacePewPew.Components.Code;

/// <summary>
/// A code component that controls a big explosion when a ship is destroyed
/// </summary>
public class BigExplosionComponent
	: CodeBehindComponent
{
	private readonly SpriteEntity _sprite;
	private float _radius = 4;
	private float _alpha = 1;
	private Entity _explodingTarget;
	private float _maxSize;
	private int _stage;
	private GorgonColor _originalColor;

	/// <summary>
	/// Stage 0 grows the sprite and removes the target once it reaches full size; stage 1 fades and
	/// shrinks it; stage 2 keeps it at zero.
	/// </summary>
	protected override void OnVariableUpdate(float frameDelta)
	{
		if (_explodingTarget is null)
		{
			return;
		}

		switch (_stage)
		{
			case 0:
				// Grows 1000 units per second; at 60 frames a second a target 50 wide (max 100)
				// fills in about 6 frames.
				_radius += 1000 * frameDelta;

				if (_radius > _maxSize)
				{
					_radius = _maxSize;
					DeleteInstance(_explodingTarget);
					++_stage;
				}
				break;
			case 1:
				_alpha -= frameDelta * 0.5f;
				_radius -= 500 * frameDelta;

				if ((_radius < 0) || (_alpha <= 0))
				{
					_radius = 0;
					++_stage;
				}
				break;
		}
		_sprite.Sprite.Size = new Size2((int)_radius, (int)_radius);
		// Color is multiplied by alpha, giving a premultiplied fade.
		_sprite.Sprite.Tint = new GorgonColor(_originalColor * _alpha, _alpha);

	}

	protected override void OnInitialize()
	{
	}

	protected override void OnShutdown()
	{
	}

	/// <summary>
	/// Function to start an explosion on an exploding target.
	/// </summary>
	/// <param name="target">The target to explode.</param>
	public void Explode(Entity target)
	{
		_explodingTarget = target;
		_sprite.IsEnabled = true;
		_sprite.IsVisible = true;
		_originalColor = _sprite.Sprite.Tint;

		// Max size is the width/height of the entity being blown up.
		var aabbEntity = (IAabbEntity)target;
		// Throws an invalid cast when the target has no bounding box.
		_maxSize = Math.Max(aabbEntity.Aabb.Bounds.Width, aabbEntity.Aabb.Bounds.Height) * 2;
	}

	public BigExplosionComponent(SpriteEntity entity, CodeBehindData data) : base(entity, data)
	{
		_sprite = entity;
	}
}
