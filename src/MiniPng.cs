/*
 * Minimal PNG reader that returns only the middle pixel row of an image as colors. DecodeMiddleRow
 * checks the signature and walks the chunks to read the header and gather all image data. It
 * inflates that data with DeflateStream and undoes each row's filter into a plain pixel buffer. It
 * then picks the row at height / 2. Paeth serves the filter step, and BE reads big-endian lengths
 * and header fields.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Tweener;

/// <summary>
/// Handles the gradient ABM PNG is ALWAYS monotonous in height
/// </summary>
internal static class MiniPng
{
    private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

    /// <summary>
    /// Decodes a non-interlaced PNG and returns the middle row as an array of colors.
    /// Throws if the image is empty, not PNG, has unsupported bit depth or color type,
    /// or is interlaced.
    /// </summary>
    public static Color[] DecodeMiddleRow(byte[] png)
    {
        if (png == null || png.Length < 8)
            throw new NotSupportedException("empty stream");
        for (int i = 0; i < 8; i++)
            if (png[i] != Signature[i])
                throw new NotSupportedException("not a PNG (bad signature)");

        int pos = 8, width = 0, height = 0, bitDepth = 0, colorType = 0, interlace = 0;
        using var data = new MemoryStream();
        // Each chunk is a 4-byte big-endian length, a 4-byte type, the data and a 4-byte CRC. The
        // loop stops at IEND or when fewer than 8 bytes remain.
        while (pos + 8 <= png.Length)
        {
            int len = BE(png, pos); pos += 4;
            string type = Encoding.ASCII.GetString(png, pos, 4); pos += 4;
            if (pos + len + 4 > png.Length) throw new NotSupportedException("truncated chunk");
            if (type == "IHDR")
            {
                width = BE(png, pos); height = BE(png, pos + 4);
                bitDepth = png[pos + 8]; colorType = png[pos + 9]; interlace = png[pos + 12];
            }
            else if (type == "IDAT")
                data.Write(png, pos, len);
            else if (type == "IEND")
                break;
            pos += len + 4;
        }

        if (bitDepth != 8) throw new NotSupportedException("bit depth != 8");
        if (interlace != 0) throw new NotSupportedException("interlaced PNGs not supported");
        if (colorType != 2 && colorType != 6) throw new NotSupportedException("only RGB (2) and RGBA (6) supported, got colorType=" + colorType);

        // Only 8-bit samples are accepted, so a pixel is 3 bytes (RGB) or 4 (RGBA). A 10-pixel
        // RGBA row is therefore 40 bytes.
        int bpp = colorType == 2 ? 3 : 4;
        int rowLen = width * bpp;

        data.Position = 2; // skip zlib header; zlib trailer is ignored by DeflateStream
        // Every decoded row carries one leading filter-type byte, hence 1 + rowLen bytes per row.
        byte[] raw = new byte[height * (1 + rowLen)];
        using (var defl = new DeflateStream(data, CompressionMode.Decompress))
        {
            int got = 0;
            while (got < raw.Length)
            {
                int read = defl.Read(raw, got, raw.Length - got);
                if (read <= 0) throw new NotSupportedException("DEFLATE stream ended early");
                got += read;
            }
        }

        byte[] rows = new byte[height * rowLen];
        int ri = 0;
        for (int y = 0; y < height; y++)
        {
            byte ft = raw[ri++];
            int dst = y * rowLen;
            for (int x = 0; x < rowLen; x++)
            {
                // a, b and c are the same byte of the pixel to the left, the pixel above and the
                // pixel above-left. They are read from already unfiltered output and are zero
                // outside the image.
                byte a = x >= bpp ? rows[dst + x - bpp] : (byte)0;
                byte b = y > 0 ? rows[dst - rowLen + x] : (byte)0;
                byte c = x >= bpp && y > 0 ? rows[dst - rowLen + x - bpp] : (byte)0;
                byte v = raw[ri++];
                rows[dst + x] = ft switch
                {
                    0 => v,
                    1 => (byte)(v + a),
                    2 => (byte)(v + b),
                    3 => (byte)(v + ((a + b) / 2)),
                    4 => (byte)(v + Paeth(a, b, c)),
                    _ => throw new NotSupportedException("unknown filter " + ft),
                };
            }
        }

        // For height 5 the row at index 2 is used, and any alpha byte is dropped.
        int mid = height / 2;
        var colors = new Color[width];
        int off = mid * rowLen;
        for (int x = 0; x < width; x++)
        {
            int p = off + x * bpp;
            byte r = rows[p], g = rows[p + 1], bb = rows[p + 2];
            colors[x] = Color.FromArgb(r, g, bb);
        }
        return colors;
    }

    /// <summary>
    /// The neighbour closest to a + b - c wins, with ties going to a, then b. Example: a=10, b=20,
    /// c=15 gives p=15 and distances 5, 5 and 0, so c is returned.
    /// </summary>
    private static byte Paeth(byte a, byte b, byte c)
    {
        int p = a + b - c;
        int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
        if (pa <= pb && pa <= pc) return a;
        return pb <= pc ? b : c;
    }

    private static int BE(byte[] data, int offset) =>
        (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
}
