// Part of the stand-in for the graphics library: shaders and constant buffers. Nothing is compiled: a
// shader is only a handle for the shader states, a constant buffer keeps the bytes written to it.
namespace Gorgon.Graphics.Core;

// Nothing creates a macro: the effects hand their empty Macros list to the shader factory.
public sealed class GorgonShaderMacro;

public abstract class GorgonShader : IDisposable
{
    public void Dispose()
    {
    }
}

public sealed class GorgonPixelShader : GorgonShader
{
    internal GorgonPixelShader()
    {
    }
}

public sealed class GorgonVertexShader : GorgonShader
{
    internal GorgonVertexShader()
    {
    }
}

public static class GorgonShaderFactory
{
    public static T Compile<T>(GorgonGraphics graphics, string shaderSource, string entryPoint, bool debug = false, IEnumerable<GorgonShaderMacro>? macros = null, string? sourcePath = null)
        where T : GorgonShader
    {
        return (T)Activator.CreateInstance(typeof(T), true);
    }
}

public class GorgonConstantBufferInfo(int sizeInBytes)
{
    public int SizeInBytes { get; } = sizeInBytes;
    public string Name { get; set; } = string.Empty;
    public ResourceUsage Usage { get; set; } = ResourceUsage.Default;
}

public sealed class GorgonConstantBuffer
{
    internal byte[] Data { get; }

    public unsafe void SetData<T>(in T value)
        where T : unmanaged
    {
        fixed (byte* dest = Data)
        fixed (T* src = &value)
        {
            Buffer.MemoryCopy(src, dest, Data.Length, System.Math.Min(sizeof(T), Data.Length));
        }
    }

    internal GorgonConstantBuffer(int size) => Data = new byte[size];
}

public sealed class GorgonConstantBufferView : IDisposable
{
    public GorgonConstantBuffer Buffer { get; }

    public static GorgonConstantBufferView CreateConstantBuffer(GorgonGraphics graphics, GorgonConstantBufferInfo info) => new(info);

    public void Dispose()
    {
    }

    private GorgonConstantBufferView(GorgonConstantBufferInfo info)
    {
        Buffer = new GorgonConstantBuffer(info.SizeInBytes);
    }
}
