// Part of the stand-in for the graphics library: the camera that effect passes and the lighting pass may
// take; the callers always pass null, and the stand-in draws in target pixels.
namespace Gorgon.Renderers.Cameras;

public interface IGorgon2DCamera
{
}
