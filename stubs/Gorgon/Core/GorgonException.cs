// Part of the stand-in for the graphics library: its exception types and result codes.
namespace Gorgon.Core;

public enum GorgonResult
{
    CannotCreate,
    CannotCompile,
    CannotRead,
    NotInitialized
}

public class GorgonException : Exception
{
    public GorgonException(GorgonResult result, string message)
        : base(message)
    {
    }
}

public class ArgumentEmptyException(string paramName) : ArgumentException("The parameter must not be empty.", paramName);

public interface IGorgonNamedObject
{
    string Name { get; }
}
