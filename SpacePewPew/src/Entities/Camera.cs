/*
 * Wraps a CameraData record as an entity and maps between world positions and view pixels. Project
 * and Unproject combine the transform's position and scale, the view size, the aspect ratio and a
 * parallax divisor, and their X and Y results undo each other. The view size is an explicit value
 * in the data, or a fallback field when that is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using Gorgon.Renderers;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Renderers;
using RectangleF = SharpDX.RectangleF;
using Size2 = SharpDX.Size2;

namespace SpacePewPew.Entities;

public class Camera
	: Entity
{
	private readonly CameraData _data;

	public IReadOnlyList<string> QueueNames
	{
		get => _data.Queues;
		// A null list is stored as an empty array, so the getter never returns null.
		set => _data.Queues = value?.ToArray() ?? Array.Empty<string>();
	}
	
	public float ResolutionScale
	{
		get; set;
	} = 1.0f;

	public bool IsViewAutoSized => !_data.ViewSize.HasValue;

	public float AspectRatio => ViewSize.Width / (float)ViewSize.Height;

	/// <summary>
	/// When the data holds no size, the setter changes only the fallback; otherwise both change, so
	/// setting never turns auto-sizing on or off.
	/// </summary>
	public Size2 ViewSize
	{
		get => _data.ViewSize ?? _viewSize;
		set
		{
			_viewSize = value;
			if(_data.ViewSize is not null)
			{
				_data.ViewSize = value;
			}
		}
	}

	private Size2 _viewSize = new(16, 16);

	public IReadOnlyList<string> PostProcessEffects
	{
		get => _data.PostProcessEffects;
		set => _data.PostProcessEffects = value.ToArray();
	}

	public IReadOnlyList<RenderQueue> RenderQueues 
	{
		get => _queues;
		internal set
		{
			_queues.Clear();
			if(value.Count > 0)
			{
				_queues.AddRange(value);
			}
		}
	}

	private readonly List<RenderQueue> _queues = new();

	/// <summary>
	/// Example: a 16 by 16 view, camera at the origin with scale 1 and parallax 1, maps world X 0
	/// to pixel 8, the centre, and X 1 to 16, the right edge.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Vector4 Project(Vector3 unprojected, int parallax) =>
		new(ViewSize.Width * (1.0f + ((unprojected.X - Transform.Position.X) * Transform.Scale.X / parallax)) * 0.5f,
			ViewSize.Height * (1.0f + ((unprojected.Y - Transform.Position.Y) * AspectRatio * Transform.Scale.Y / parallax)) * 0.5f,
			unprojected.Z, 1);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Vector4 Unproject(Vector3 projected, int parallax) =>
		new((((2 * projected.X / ViewSize.Width) - 1) * parallax / Transform.Scale.X) + Transform.Position.X,
		   ((2 * projected.Y / ViewSize.Height - 1) * parallax / (Transform.Scale.Y * AspectRatio)) + Transform.Position.Y,
		   projected.Z, 0);

	public Vector2 TransformVector(Vector2 vector) => new(vector.X / (ViewSize.Width * 0.5f));

	public Vector2 UntransformVector(Vector2 vector) => new(vector.X * ViewSize.Width * 0.5f);

	public RectangleF GetTargetRegion(Vector2 target, Vector2 size)
	{
		// Vertical extents are divided by the aspect ratio, since Project multiplies Y offsets by
		// it.
		var scale = 1 / AspectRatio;
		var v = TransformVector(size);
		return new(-v.X + target.X, -v.Y * scale + target.Y, v.X * 2, (v.Y * 2) * scale);
	}

	protected override void OnApplyTransform(Gorgon2D renderer, Camera camera)
	{
	}

	internal Camera(CameraData data)
		: base(data.Name, data) => _data = data;

	/// <summary>
	/// Calls OnGetData first, then returns the camera's own CameraData instance rather than a copy.
	/// </summary>
	public CameraData ToData()
	{
		OnGetData();
		return _data;
	}

	public float GetDistanceFromOrigin(Vector2 origin) => Vector2.Distance(Transform.Position.ToVector2(), origin);

	/// <summary>
	/// The fallback size takes the current size, so the view stays at its last size.
	/// </summary>
	public void ResetViewSize()
	{
		_viewSize = ViewSize;
		_data.ViewSize = null;
	}

	protected override Entity OnClone(string name) => new Camera(new(_data, name));
}
