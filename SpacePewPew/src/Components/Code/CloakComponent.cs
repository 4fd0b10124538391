using System.Numerics;
using Gorgon.Core;
using Gorgon.Diagnostics;
using Gorgon.Math;
using Gorgon.UI;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components.Code;

/// <summary>
/// A code component to control the cloak
/// </summary>
public class CloakComponent
	: CodeBehindComponent
{
	private readonly Ship _shipEntity;
	private DisplacementSpriteComponent _displaceSprite;
	private float _cloakAngle = 180;
	private float _cloakAmount;
	private Vector2 _cloakChroma = Vector2.Zero;

	/// <summary>
	/// Property to set or return the cloak amount.
	/// </summary>
	public float CloakAmount
	{
		get => _cloakAmount;
		set => _cloakAmount = value;
	}

	/// <summary>
	/// Function called when a fixed update occurs.
	/// </summary>
	/// <param name="timeStep">The time elapsed since the last frame, in seconds.</param>
	/// <remarks>
	/// Fixed updates occur at 60Hz <i>always</i>, regardless of the processing power of the system.
	/// </remarks>
	protected override void OnFixedUpdate(float timeStep)
	{
		float radAngle = _cloakAngle.ToRadians();

		// cos times sin equals half of sin(2θ), so the amount swings between -0.125 and 0.125.
		_cloakAmount = radAngle.Cos() * radAngle.Sin() * 0.25f;

		// A random step of 0 to 15 degrees per second makes the shimmer uneven.
		_cloakAngle += GorgonRandom.RandomSingle(0f, 15f) * timeStep;
		if (_cloakAngle >= 360)
		{
			_cloakAngle -= 360;
		}

		float shipAngle = _shipEntity.Transform.Angle.ToRadians();
		// The ship angle is mapped into 0..1 on each axis for the aberration scale.
		float x = (shipAngle.FastCos() + 1) * 0.5f;
		float y = (shipAngle.FastSin() + 1) * 0.5f;
		_cloakChroma = new Vector2(x, y);
	}

	/// <summary>
	/// Function to update variable components of the cloak.
	/// </summary>
	/// <param name="frameDelta">Time elapsed since last frame, in seconds.</param>
	/// <remarks>
	/// <para>
	/// A variable update will occur every frame.
	/// </para>
	/// </remarks>
	protected override void OnVariableUpdate(float frameDelta)
	{
		// Initialization found no displacement sprite to shimmer.
		if (_displaceSprite is null)
		{
			return;
		}

		_displaceSprite.Strength = _cloakAmount;
		_displaceSprite.ChromaticAberrationScale = _cloakChroma;
	}

	/// <summary>
	/// Function to initialize the component.
	/// </summary>
	protected override void OnInitialize()
	{
		if (_shipEntity.DisplaceSprite is null)
		{
			GorgonApplication.Log.Print($"ERROR: No displacement sprite was found on the ship '{_shipEntity.Name}'.", LoggingLevel.Simple);
			return;
		}

		_displaceSprite = _shipEntity.DisplaceSprite;
		// The ship is marked cloak-capable only when it has a displacement sprite.
		_shipEntity.ShipConfiguration.HasCloak = true;
	}

	/// <summary>
	/// Function to shut down the component.
	/// </summary>
	protected override void OnShutdown()
	{
		_shipEntity.ShipConfiguration.HasCloak = false;
		_displaceSprite = null;
	}

	public CloakComponent(Ship entity, CodeBehindData data) : base(entity, data)
	{
		_shipEntity = entity;
	}
}
