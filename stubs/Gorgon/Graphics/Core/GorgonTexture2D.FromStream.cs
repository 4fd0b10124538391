// Part of the stand-in for the graphics library: loading a 2D texture from a stream of image data.
using Gorgon.Graphics.Imaging.Codecs;

namespace Gorgon.Graphics.Core;

public partial class GorgonTexture2D
{
    public static GorgonTexture2D FromStream(GorgonGraphics graphics, Stream stream, IGorgonImageCodec codec, long? size, GorgonTexture2DLoadOptions options) =>
        new(graphics, options.Name ?? string.Empty, codec.Decode(stream));
}
