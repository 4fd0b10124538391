// Part of the stand-in for the graphics library: shaders and constant buffers. Nothing is compiled: a
// shader keeps its source and entry point, a constant buffer keeps the bytes written to it.
namespace Gorgon.Graphics.Core;

public sealed record GorgonShaderMacro(string Name, string? Value = null);

public abstract class GorgonShader : IDisposable
{
    public string Name => EntryPoint;
    internal string SourceCode { get; set; } = string.Empty;
    internal string EntryPoint { get; set; } = string.Empty;
    internal string? SourcePath { get; set; }
    internal IReadOnlyList<GorgonShaderMacro> Macros { get; set; } = [];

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
        var shader = (T)Activator.CreateInstance(typeof(T), true);
        shader.SourceCode = shaderSource;
        shader.EntryPoint = entryPoint;
        shader.SourcePath = sourcePath;
        shader.Macros = macros?.ToArray() ?? [];
        return shader;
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
    public string Name { get; }

    public static GorgonConstantBufferView CreateConstantBuffer(GorgonGraphics graphics, GorgonConstantBufferInfo info) => new(info);

    public void Dispose()
    {
    }

    private GorgonConstantBufferView(GorgonConstantBufferInfo info)
    {
        Name = info.Name;
        Buffer = new GorgonConstantBuffer(info.SizeInBytes);
    }
}
