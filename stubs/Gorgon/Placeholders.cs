// Part of the stand-in for the graphics library: names the callers import or alias but do not otherwise use.
namespace Gorgon.Input
{
    public sealed class GorgonPointingDevice;
}

namespace Gorgon.Editor.Animations
{
    public static class EditorAnimations;
}

namespace Gorgon.Diagnostics
{
    public static class Debug;
}

namespace Gorgon.Editor.Converters
{
    public static class EditorConverters;
}
