// Part of the stand-in for the graphics library: lets records and init-only setters compile against
// Mono's mscorlib, which lacks this type.
namespace System.Runtime.CompilerServices;

internal static class IsExternalInit
{
}
