using Gorgon.Math;
using Gorgon.Graphics;
using Gorgon.Renderers;
using Gorgon.Renderers.Lights;
using SpacePewPew.Components;
using SpacePewPew.Mapping.Data;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace SpacePewPew.Entities;

/// <summary>
/// An entity that represents a hardware light.
/// </summary>
public class Light
        : Entity
{
    #region Variables.
    // The light data.
    private readonly LightData _data;
    // The GPU lights.
    private readonly GorgonPointLight _pointLight;
    private readonly GorgonDirectionalLight _dirLight;

    /// <summary>
    /// Value representing the distance of a full-range light.
    /// </summary>
    public static readonly float FullRange = float.MaxValue.Sqrt();
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the type of light.
    /// </summary>
    public LightType LightType
    {
        get => _data.Type;
        set => _data.Type = value;
    }

    /// <summary>
    /// Property to return the color for the light.
    /// </summary>
    public GorgonColor Color
    {
        get => _data.Color;
        // The value goes to the stored data and both GPU lights, so switching LightType later
        // keeps the same color.
        set => _data.Color = _pointLight.Color = _dirLight.Color = value;
    }

    /// <summary>
    /// Property to return whether specularity should be used for the light.
    /// </summary>
    public bool SpecularEnabled
    {
        get => _data.UseSpecular;
        set => _data.UseSpecular = _pointLight.SpecularEnabled = _dirLight.SpecularEnabled = value;
    }

    /// <summary>
    /// Property to return the specular power for the light.
    /// </summary>
    public float SpecularPower
    {
        get => _data.SpecularPower;
        set => _data.SpecularPower = _pointLight.SpecularPower = _dirLight.SpecularPower = value;
    }

    /// <summary>
    /// Property to return the intensity for the light.
    /// </summary>
    public float Intensity
    {
        get => _data.Intensity;
        set => _data.Intensity = _pointLight.Intensity = _dirLight.Intensity = value;
    }

    /// <summary>
    /// Property to return the range of the light.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Setting a value of <see cref="FullRange"/> here will cause the light to use the full visible space on the viewport to draw light.
    /// </para>
    /// </remarks>
    public float Range
    {
        get => _data.Range;
        // Attenuation and range only apply to the point light.
        set => _data.Range = _pointLight.Range = value;
    }

    /// <summary>
    /// Property to return the constant attenuation for the light.
    /// </summary>
    public float ConstantAttenuation
    {
        get => _data.ConstantAttenuation;
        // Attenuation only applies to the point light; the directional light has no such setting.
        set => _data.ConstantAttenuation = _pointLight.ConstantAttenuation = value;
    }

    /// <summary>
    /// Property to return the linear attenuation for the light.
    /// </summary>
    public float LinearAttenuation
    {
        get => _data.LinearAttenuation;
        set => _data.LinearAttenuation = _pointLight.LinearAttenuation = value;
    }

    /// <summary>
    /// Property to return the quadratic attenuation for the light.
    /// </summary>
    public float QuadraticAttenuation
    {
        get => _data.QuadraticAttenuation;
        set => _data.QuadraticAttenuation = _pointLight.QuadraticAttenuation = value;
    }

    /// <summary>
    /// Property to return the direction where the light will project.
    /// </summary>
    /// <remarks>
    /// Only used when the <see cref="LightType"/> is set to <see cref="LightType.Directional"/>.
    /// </remarks>
    public Vector3 Direction
    {
        get => _data.Direction;
        set
        {
            _data.Direction = value;
            _dirLight.LightDirection = value;

            // Moving the entity keeps its shown position in step with the new direction.
            UpdateDirectionalPosition();
        }
    }

    /// <summary>
    /// Property to return the list of queues to apply for shader parameters.
    /// </summary>
    public IReadOnlyList<string> Queues
    {
        get => _data.Queues;
        // Copied to an array so later changes to the caller's list do not reach the stored data; a
        // null value throws.
        set => _data.Queues = value.ToArray();
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to update the position for a directional light.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This simulates the positioning of the directional light so the engine can visualize the light.
    /// </para>
    /// <para>
    /// Update this property when the direction changes.
    /// </para>
    /// </remarks>
    private void UpdateDirectionalPosition()
    {
        // Point lights keep their own position; only directional lights are placed from the
        // direction.
        if (LightType != LightType.Directional)
        {
            return;
        }

        // The position is one unit back along the direction, so a direction of (0, 0, 5) gives (0,
        // 0, -1). A zero direction gives NaN components.
        Vector3 direction = Vector3.Normalize(Direction);
        Transform.LocalPosition = new Vector3(
            -direction.X,
            -direction.Y,
            -direction.Z
        );
    }

    /// <summary>
    /// Function to apply the transformation to the render renderer.
    /// </summary>
    /// <param name="renderer">The renderer to alter.</param>
    /// <param name="camera">The camera used to project the renderer's transformations.</param>
    protected override void OnApplyTransform(Gorgon2D renderer, Camera camera)
    {
        // Directional lights never update their position, they're always as if they were baked into the scene.
        if (LightType == LightType.Directional)
        {
            // Directional lights need no projection, so only the point light follows the camera.
            return;
        }

        // Get the position of the light relative to the camera.
        _pointLight.Position = Transform.GetProjectedPosition(camera);
    }

    /// <summary>
    /// Function to return the light renderer object required.
    /// </summary>
    /// <returns>The renderer light object.</returns>
    internal GorgonLightCommon? GetGpuLight() => LightType switch
    {
        LightType.Point => _pointLight,
        LightType.Directional => _dirLight,
        _ => null
    };

    /// <summary>
    /// Function to return a fully populated data object.
    /// </summary>
    /// <returns>A <see cref="LightData"/> object containing the current properties for this entity.</returns>
    public LightData GetData()
    {
        OnGetData();
        return _data;
    }

    /// <summary>
    /// Function to clone this entity.
    /// </summary>
    /// <param name="name">The name for the entity.</param>
    /// <returns>The new entity instance.</returns>
    protected override Entity OnClone(string name) => new Light(new LightData(_data, name));

    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="Light"/> class.
    /// </summary>
    /// <param name="data">The data used to populate the instance.</param>
    internal Light(LightData data)
        : base(data.Name, data)
    {
        _data = data;
        // Both GPU lights are built up front from the same data so switching LightType needs no
        // new allocation.
        _pointLight = new GorgonPointLight(data.Name)
        {
            Color = Color,
            Intensity = Intensity,
            SpecularEnabled = SpecularEnabled,
            SpecularPower = SpecularPower,
            ConstantAttenuation = ConstantAttenuation,
            LinearAttenuation = LinearAttenuation,
            QuadraticAttenuation = QuadraticAttenuation,
            Range = Range
        };

        _dirLight = new GorgonDirectionalLight(data.Name)
        {
            Color = Color,
            Intensity = Intensity,
            SpecularEnabled = SpecularEnabled,
            SpecularPower = SpecularPower,
            LightDirection = Direction
        };

        // Runs last, after both the data and the directional light are set, so a directional light
        // starts at its shown position.
        UpdateDirectionalPosition();
    }
    #endregion
}
