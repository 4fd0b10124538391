// Part of the stand-in for the graphics library: the binary sprite codec. Layout (little-endian): "GSPR", int32 version,
// float32 size W,H, anchor X,Y, scale X,Y, angle, depth, colour R,G,B,A, texture region X,Y,W,H, int32 texture array index.
using System.Text;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using SharpDX;
using Vector2 = System.Numerics.Vector2;

namespace Gorgon.IO;

public sealed class GorgonV3SpriteBinaryCodec
{
    public GorgonSprite FromStream(Stream stream, GorgonTexture2DView overrideTexture)
    {
        var reader = new BinaryReader(stream, Encoding.ASCII);

        if (new string(reader.ReadChars(4)) != "GSPR")
        {
            throw new IOException("The data is not a binary sprite.");
        }

        reader.ReadInt32();

        return new GorgonSprite
        {
            Texture = overrideTexture,
            Size = new Size2F(reader.ReadSingle(), reader.ReadSingle()),
            Anchor = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
            Scale = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
            Angle = reader.ReadSingle(),
            Depth = reader.ReadSingle(),
            Color = new GorgonColor(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()),
            TextureRegion = new RectangleF(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()),
            TextureArrayIndex = reader.ReadInt32()
        };
    }

    // The renderer is not needed to rebuild a sprite here.
    public GorgonV3SpriteBinaryCodec(Gorgon2D renderer)
    {
    }
}
