using System.Numerics;
using Gorgon.Graphics;
using Gorgon.Math;
using Gorgon.Timing;
using SpacePewPew.Collision;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components.Code;

/// <summary>
/// The behaviors for a bullet
/// </summary>
public class BulletBehaviorComponent
	: CodeBehindComponent
{
	private readonly SpriteEntity _entity;
	private Vector2 _relativePosition;
	private Vector2 _position;
	private GorgonColor _startColor;
	private float _angleRads;
	private float _gunAngleRads;
	private float _gunAngleDeg;
	private ShipGun _gun;
	private float _timeout;
	private EngineComponent _engine;
	private float _startTime;

	/// <summary>
	/// Property to return the ship that owns this bullet.
	/// </summary>
	public Ship Ship
	{
		get;
		private set;
	}

	/// <summary>
	/// Function called when an entity collides with another.
	/// </summary>
	/// <param name="collider">The entity colliding.</param>
	/// <param name="collidee">The entity that was collided with.</param>
	/// <param name="mtv">MTV of the collision.</param>
	protected override void OnCollision(Entity collider, Entity collidee, Vector2 mtv)
	{
		// Damage applies only when this bullet hits a ship other than the one that fired it.
		if ((Ship is null) || (collider != Entity) || (collidee is not Ship hitShip) || (hitShip == Ship))
		{
			return;
		}

		// This result is replaced below for any alpha under 0.75, so in effect damage equals alpha
		// under 0.75 and is full otherwise, and exactly 0.5 also gives full.
		float damageMod = _entity.Sprite.Tint.Alpha switch
		{
			> 0.25f and < 0.5f => 0.5f,
			> 0.5f and < 0.75f => 0.75f,
			< 0.25f => _entity.Sprite.Tint.Alpha,
			_ => 1
		};

		if (_entity.Sprite.Tint.Alpha < 0.75f)
		{
			damageMod = _entity.Sprite.Tint.Alpha;
		}

		GetCode<DamageComponent>(collidee)?.DoDamage(new Vector2(mtv.X + _entity.Transform.Position.X, mtv.Y + _entity.Transform.Position.Y),
		                                               _gun,
		                                               damageMod);
		_timeout = 0;
		_entity.IsVisible = false;
		DeleteInstance(_entity);
	}

	/// <summary>
	/// Function to update the bullet movement.
	/// </summary>
	/// <param name="timeStep">The time elapsed since the last frame, in seconds.</param>
	/// <remarks>
	/// Fixed updates occur at 60Hz <i>always</i>, regardless of the processing power of the system.
	/// </remarks>
	protected override void OnFixedUpdate(float timeStep)
	{
		base.OnFixedUpdate(timeStep);

		if (_gun is null)
		{
			return;
		}

		// The gun offset is scaled by the view size into view units, and the Y part is also
		// divided by the aspect ratio.
		var offset = new Vector2((_gun.Offset.X * 2) / Engine.CurrentCamera.ViewSize.Width, (_gun.Offset.Y * 2) / Engine.CurrentCamera.ViewSize.Height * 1.0f / Engine.CurrentCamera.AspectRatio);

		float angle = _angleRads;

		float sin = angle.FastSin();
		float cos = angle.FastCos();

		var actualOffset = new Vector2((offset.X * cos) - (offset.Y * sin), (offset.X * sin) + (offset.Y * cos));
		// The bullet's speed is 125 plus the current speed of the shooter's engine.
		float bulletSpeed = 125 + (_engine?.CurrentSpeed ?? 0);

		angle = _gunAngleRads;

		// Calculate bullet speed.
		sin = angle.FastSin();
		cos = angle.FastCos();
		_relativePosition.X += sin * ((bulletSpeed * 0.01f) * timeStep);
		_relativePosition.Y += -cos * ((bulletSpeed * 0.01f) * timeStep);
		// The relative position is kept apart from the floating origin so that moving the origin
		// does not throw the bullet off its path.
		_position = new Vector2(_relativePosition.X + FloatingOrigin.Distance.X + actualOffset.X, _relativePosition.Y + FloatingOrigin.Distance.Y + actualOffset.Y);
	}

	/// <summary>Function called when rendering a variable frame.</summary>
	/// <param name="frameDelta">The time elapsed since the last frame, in seconds.</param>
	/// <remarks>
	/// <para>
	/// Variable updates occur once per rendered frame and may occur multiple times during a fixed update or at intervals <b>not</b> 
	/// equal to the fixed update.
	/// </para>
	/// </remarks>
	protected override void OnVariableUpdate(float frameDelta)
	{
		if (_gun is null)
		{
			return;
		}

		// Lifetime is measured in wall-clock time from the shot, not by adding up frame deltas.
		_timeout = GorgonTiming.SecondsSinceStart - _startTime;

		// Die if we've hit our max time.
		if ((_timeout >= _gun.BulletLifeTime) || (!_entity.IsVisible))
		{
			_timeout = 0;
			DeleteInstance(_entity);				
			return;
		}

		// Both 0.85 factors cancel, so alpha falls in a straight line from 1 to 0 over the
		// bullet's lifetime.
		float fade = 1.0f - ((_timeout * 0.85f) / (_gun.BulletLifeTime * 0.85f));

		_entity.Sprite.Tint = new GorgonColor(_startColor * fade, fade);
		_entity.Transform.LocalAngle = _gunAngleDeg;
		_entity.Transform.LocalPosition = new Vector3(_position, _entity.Transform.LocalPosition.Z);
	}

	/// <summary>
	/// Function called when the component is being initialized.
	/// </summary>
	protected override void OnInitialize()
	{
		Ship = null;
		_startColor = GorgonColor.White;
		_position = Entity.Transform.Position.ToVector2();
	}

	/// <summary>
	/// Function to shut down the component.
	/// </summary>
	protected override void OnShutdown()
	{
	}

	/// <summary>
	/// Function to fire this bullet.
	/// </summary>
	/// <param name="whoShot">The entity that fired the bullet.</param>
	/// <param name="gun">The gun that fired the bullet.</param>
	public void Shoot(Ship whoShot, ShipGun gun)
	{
		_entity.IsVisible = true;
		_entity.IsEnabled = true;
		Ship = whoShot;
		_gun = gun;

		float angle = Ship.Transform.Angle;

		// The ship angle is wrapped into 0..360 once only, so values past plus or minus 720 stay
		// out of range.
		if (angle < 0)
		{
			angle = 360 + angle;
		}
		else if (angle >= 360)
		{
			angle -= 360;
		}

		// The actual facing direction of our shot (with non standard grid orientation,
		// but graphics orientation).
		float targetAngle = gun.Angle + 90 - angle;

		// Clamp result.
		if (targetAngle > 180)
		{
			targetAngle -= 360;
		}
		else if (targetAngle < -180)
		{
			targetAngle = 360 + targetAngle;
		}

		// The firing angle relative to the ship is clamped to the gun's arc, then turned back into
		// a world angle.
		_gunAngleDeg = targetAngle.Min(gun.MaxAngle).Max(gun.MinAngle) + angle;
		_angleRads = Ship.Transform.Angle.ToRadians();
		_gunAngleRads = _gunAngleDeg.ToRadians();
		_position = _entity.Transform.Position.ToVector2();
		_relativePosition = new Vector2(_entity.Transform.Position.X - FloatingOrigin.Distance.X, _entity.Transform.Position.Y - FloatingOrigin.Distance.Y);
		_engine = GetCode<EngineComponent>(whoShot);
		_startTime = GorgonTiming.SecondsSinceStart;
	}

	public BulletBehaviorComponent(SpriteEntity entity, CodeBehindData data) : base(entity, data)
	{
		_entity = entity;
	}
}
