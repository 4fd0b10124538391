using System.Numerics;
using System.Runtime.InteropServices;

namespace SpacePewPew.Effects.Shaders;

/// <summary>
/// The planet parameters for the sphere shader, laid out as the <c>PlanetRenderData</c> constant buffer in Planetoid.hlsl (slot 2).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct PlanetRenderData
{
    /// <summary>
    /// The size of the data, in bytes (constant buffers come in multiples of 16).
    /// </summary>
    public const int SizeInBytes = 16;

    /// <summary>
    /// The rotation of the surface around the vertical (X) and horizontal (Y) axes, in radians.
    /// </summary>
    public Vector2 RotationAngle;

    // Pads the buffer to 16 bytes.
    private readonly Vector2 _padding;
}
