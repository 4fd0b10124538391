using System.Numerics;
using Gorgon.Math;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components;

/// <summary>
/// A transform component used to define the position, rotation, and scale of a parallax entity
/// </summary>
public class TransformComponent : Component
{
	/// <summary>
	/// Transform data is held by reference, so changes show up in whatever owns the same
	/// TransformData.
	/// </summary>
	private readonly TransformData _data;

	private TransformComponent _parent;
	private bool _ignoreRotation;

	/// <summary>
	/// Property to set or return whether Parallax will be disabled globally.
	/// </summary>
	public static bool DisableParallax
	{
		get;
		set;
	}

	/// <summary>
	/// Property to return the name of the parent entity.
	/// </summary>
	/// <remarks>
	/// This mainly used by the world template system.
	/// </remarks>
	internal string ParentName
	{
		get => _data.Parent;
		set => _data.Parent = value;
	}

	/// <summary>
	/// Property to set or return whether to inherit the parent entity's scale or not.
	/// </summary>
	public bool InheritScale
	{
		get;
		set;
	}

	/// <summary>
	/// Property to set or return whether to ignore parent entity rotation.
	/// </summary>
	public bool IgnoreParentRotation
	{
		get
		{
			if (Parent is not null)
			{
				// Ignoring rotation carries down the chain: once any ancestor ignores it, every
				// descendant does too.
				return Parent.IgnoreParentRotation || _ignoreRotation;
			}

			return _ignoreRotation;
		}
		set => _ignoreRotation = value;
	}

	/// <summary>
	/// Property to set or return the anchor point for the position/rotation/scale.
	/// </summary>
	/// <remarks>
	/// When rotating or scaling an entity, the anchor point defines where the rotation/scaling occurs within the entity. For example, if the Anchor is set to 
	/// (0, 0), then the entity will rotate and scale from the top left. If the anchor is set to (0.5, 0.5), then the entity will rotate/scale from the center.
	/// </remarks>
	public Vector2 Anchor
	{
		get => _data.Anchor;
		set => _data.Anchor = value;
	}

	/// <summary>
	/// Property to set or return the position of the entity.
	/// </summary>
	public Vector3 LocalPosition
	{
		get => _data.Position;
		set => _data.Position = value;
	}

	/// <summary>
	/// Property to set or return the angle of the entity in degrees.
	/// </summary>
	public float LocalAngle
	{
		get => _data.Angle;
		set => _data.Angle = value;
	}

	/// <summary>
	/// Property to set or return the scale of the entity.
	/// </summary>
	public Vector2 LocalScale
	{
		get => _data.Scale;
		set => _data.Scale = value;
	}

	/// <summary>
	/// Property to set or return the parent for this entity.
	/// </summary>
	public TransformComponent Parent
	{
		get => _parent;
		set
		{
			if (value == _parent)
			{
				return;
			}

			_parent = value;
			// Only the parent name goes into the data, so the link can be rebuilt later by name.
			_data.Parent = value?.Entity.Name;
		}
	}

	/// <summary>
	/// Property to return the angle of the entity in degrees.
	/// </summary>
	public float Angle

	{
		get
		{
			if ((Parent is not null) && (!IgnoreParentRotation))
			{
				// Angles add up along the chain (up to a child that ignores its parent's rotation, as
				// its position does) and are not wrapped, so they can fall outside 0 to 360.
				return LocalAngle + Parent.Angle;
			}

			return LocalAngle;
		}
	}

	/// <summary>
	/// Property to return the scale of the entity. (Read-Only)
	/// </summary>
	public Vector2 Scale
	{
		get
		{
			if ((_parent is null) || (!InheritScale))
			{
				return LocalScale;
			}

			return LocalScale * _parent.Scale;
		}
	}

	/// <summary>
	/// Property to return the position of the entity. (Read-Only)
	/// </summary>
	public Vector3 Position
	{
		get
		{
			if (_parent is null)
			{
				return LocalPosition;
			}

			Vector3 result = new(), localPosition = LocalPosition;

			if (!InheritScale)
			{
				// When scale is not inherited, the local offset is still stretched by the parent's
				// scale so children keep their place on a scaled parent.
				localPosition *= new Vector3(_parent.Scale, 1);
			}

			if (!IgnoreParentRotation)
			{
				float rot = _parent.Angle.ToRadians();
				float cos = rot.FastCos();
				float sin = rot.FastSin();

				// The offset is turned by the parent's world angle around the parent origin, then
				// moved by the parent's world position.
				result.X = (localPosition.X * cos) - (localPosition.Y * sin);
				result.Y = (localPosition.X * sin) + (localPosition.Y * cos);
			}
			else
			{
				result.X = localPosition.X;
				result.Y = localPosition.Y;
			}

			result.X += _parent.Position.X;
			result.Y += _parent.Position.Y;

			// Z offsets are only added and never rotated.
			result.Z = localPosition.Z + _parent.Position.Z;

			return result;
		}
	}

	/// <summary>
	/// Property to set or return the parallax factor for the entity.
	/// </summary>
	public int LocalParallax 
	{ 
		// The setter clamps to 1..16383; a value of 1 is used whenever parallax is turned off
		// globally.
		get => DisableParallax ? 1: _data.Parallax;
		set => _data.Parallax = value.Max(1).Min(16383);
	}

	/// <summary>
	/// Property to return the parallax for the entity, including its parent's parallax.
	/// </summary>
	public int Parallax
	{
		get
		{
			if (DisableParallax)
			{
				return 1;
			}

			if (_parent is null)
			{
				return _data.Parallax;
			}

			// The parent's value comes first and every extra level past 1 is added to it, e.g.
			// parent 4 and local 3 gives 6.
			return (_parent.Parallax + (LocalParallax - 1)).Max(1).Min(16383);
		}
	}

	/// <summary>
	/// Function to return a position projected into screen space using the parallax value.
	/// </summary>
	/// <param name="camera">The current camera.</param>
	/// <returns>The projected position.</returns>
	public Vector3 GetProjectedPosition(Camera camera) => camera.Project(Position, Parallax).ToVector3();

	/// <summary>
	/// Function to update the component from the data.
	/// </summary>
	/// <param name="data">The new data.</param>
	internal void UpdateFromTemplate(TransformData data)
	{
		Anchor = data.Anchor;
		LocalAngle = data.Angle;
		LocalScale = data.Scale;
		LocalPosition = data.Position;
		LocalParallax = data.Parallax;
	}

	/// <summary>
	/// Function to return the data for the component.
	/// </summary>
	/// <returns>A new transform data.</returns>
	internal TransformData GetData() => _data;

	/// <summary>
	/// Initializes a new instance of the <see cref="TransformComponent"/> class.
	/// </summary>
	/// <param name="entity">The entity that owns this component.</param>
	/// <param name="data">The data used to build this component.</param>
	public TransformComponent(Entity entity, TransformData data)
		: base(entity)
	{
		_data = data;
	}

}
