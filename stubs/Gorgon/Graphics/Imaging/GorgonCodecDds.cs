// Part of the stand-in for the graphics library: the image codec interface and the DDS codec (uncompressed 32-bit DDS files only).
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Gorgon.Graphics.Imaging.Codecs;

public interface IGorgonImageCodec
{
    Bitmap Decode(Stream stream);
}

public sealed class GorgonCodecDds : IGorgonImageCodec
{
    // Reads the header (height at 12, width at 16, bit count at 88, red mask at 92) and the B,G,R,A pixels from byte 128.
    public Bitmap Decode(Stream stream)
    {
        var reader = new BinaryReader(stream);
        byte[] header = reader.ReadBytes(128);

        if ((header.Length < 128) || (header[0] != 'D') || (header[1] != 'D') || (header[2] != 'S') || (BitConverter.ToInt32(header, 88) != 32))
        {
            throw new IOException("The data is not an uncompressed 32-bit DDS image.");
        }

        int height = BitConverter.ToInt32(header, 12);
        int width = BitConverter.ToInt32(header, 16);
        bool redFirst = BitConverter.ToUInt32(header, 92) == 0xFF;
        byte[] pixels = reader.ReadBytes(width * height * 4);

        if (redFirst)
        {
            for (int i = 0; i < pixels.Length; i += 4)
            {
                (pixels[i], pixels[i + 2]) = (pixels[i + 2], pixels[i]);
            }
        }

        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

        for (int y = 0; y < height; ++y)
        {
            Marshal.Copy(pixels, y * width * 4, data.Scan0 + (y * data.Stride), width * 4);
        }

        bitmap.UnlockBits(data);
        return bitmap;
    }
}
