// Part of the stand-in for the graphics library: the pixel/buffer formats the callers name.
namespace Gorgon.Graphics;

public enum BufferFormat
{
    R8G8B8A8_UNorm,
    R16G16B16A16_Float,
    D24_UNorm_S8_UInt,
    D32_Float
}
