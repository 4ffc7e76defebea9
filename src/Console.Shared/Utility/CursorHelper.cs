/*
 * Builds an in-memory .cur file from a bitmap, with its header, one directory entry, and a 32-bit
 * image followed by a 1-bit AND mask. The stream is then loaded as a Cursor.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Console.Shared
{
    public static class CursorHelper
    {
        /// <summary>Makes a cursor of a bitmap (its transparent pixels stay transparent) with the hot spot given.</summary>
        public static Cursor CreateCursor(Bitmap bmp, int xHotSpot, int yHotSpot)
        {
            int w = bmp.Width, h = bmp.Height;
            // The mask uses one bit per pixel, with rows padded to 32 bits: a width of 20 gives 4
            // bytes, and a width of 33 gives 8.
            int maskStride = ((w + 31) / 32) * 4;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                // .cur file: header, one directory entry, then a 32-bit DIB with its AND mask
                int dibSize = 40 + w * h * 4 + maskStride * h;
                bw.Write((short)0); bw.Write((short)2); bw.Write((short)1);
                bw.Write((byte)w); bw.Write((byte)h); bw.Write((byte)0); bw.Write((byte)0);
                bw.Write((short)xHotSpot); bw.Write((short)yHotSpot);
                // 22 is the offset of the image, after the 6-byte header and the 16-byte entry.
                bw.Write(dibSize); bw.Write(22);
                // The height is doubled because the image holds the colour rows followed by the
                // mask rows.
                bw.Write(40); bw.Write(w); bw.Write(h * 2); bw.Write((short)1); bw.Write((short)32);
                bw.Write(0); bw.Write(w * h * 4 + maskStride * h); bw.Write(0); bw.Write(0); bw.Write(0); bw.Write(0);
                for (int y = h - 1; y >= 0; y--)
                    for (int x = 0; x < w; x++)
                        bw.Write(bmp.GetPixel(x, y).ToArgb());
                for (int y = h - 1; y >= 0; y--)
                {
                    byte[] row = new byte[maskStride];
                    for (int x = 0; x < w; x++)
                        if (bmp.GetPixel(x, y).A == 0)
                            row[x / 8] |= (byte)(0x80 >> (x % 8));
                    bw.Write(row);
                }
                bw.Flush();
                ms.Position = 0;
                return new Cursor(ms);
            }
        }
    }
}
