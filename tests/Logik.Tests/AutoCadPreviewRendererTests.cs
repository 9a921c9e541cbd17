/*
 * Checks that AutoCadPreviewRenderer reads the embedded preview bitmap out of a drawing, given
 * either a path or a stream, and that it gives null for a .dxf path and for a drawing whose 16
 * bytes at 0x20 are not Sentinel. Zeichnung builds each drawing in memory, so the test needs no
 * real drawing file.
 */
using System;
using System.Drawing;
using System.IO;
using Logik.Basis.Dms.PreviewRenderer;
using Xunit;

namespace Logik.Tests
{
    public class AutoCadPreviewRendererTests
    {
        private static readonly byte[] Sentinel = { 0x1F, 0x25, 0x6D, 0x07, 0xD4, 0x36, 0x28, 0x28, 0x9d, 0x57, 0xca, 0x3f, 0x9d, 0x44, 0x10, 0x2b };

        /// <summary>
        /// Eine .dwg mit Bildabschnitt bei 0x20: ein Eintrag (0x02) für eine 8-Bit-BMP von 4 x 2 Punkten; danach folgt ein Byte 0x02 mit unbrauchbaren Werten.
        /// </summary>
        private static byte[] Zeichnung(byte[] Kennung)
        {
            var bild = new MemoryStream();
            var b = new BinaryWriter(bild);
            // A 40-byte BITMAPINFOHEADER with no file header before it: width 4, height 2, one
            // plane, 8 bits per pixel, no compression, 8 bytes of pixel data and 256 palette
            // entries.
            b.Write(40); b.Write(4); b.Write(2); b.Write((short)1); b.Write((short)8); b.Write(0); b.Write(8); b.Write(0); b.Write(0); b.Write(256); b.Write(0);
            for (int i = 0; i < 256; i++)
            {
                // Palette entry i has equal blue, green and red bytes, so the palette runs from
                // black to white through grey.
                b.Write(i * 0x010101);
            }
            // The pixel data is two rows of four one-byte pixels. Four bytes is already a multiple
            // of four, so the rows need no padding.
            b.Write(new byte[8]);

            var zeichnung = new MemoryStream();
            var z = new BinaryWriter(zeichnung);
            z.Write(new byte[0x0D]);
            // At offset 0x0D comes the int 0x20, which gives the place of the image section.
            // Kennung is written at that place, and the 15 zero bytes that follow fill the gap
            // from 0x11 up to 0x20.
            z.Write(0x20);
            z.Write(new byte[0x20 - 0x11]);
            z.Write(Kennung);
            z.Write(0u);
            z.Write((byte)1);
            // This entry has type 2, followed by the bitmap's offset and length. The offset is
            // 0x20 + 16 + 4 + 1 + 9 + 9 = 0x47: it skips Kennung, the zero uint, the count byte
            // and both 9-byte entries, so it lands exactly on the bitmap.
            z.Write((byte)2); z.Write(0x20 + 16 + 4 + 1 + 9 + 9); z.Write((int)bild.Length);
            // This entry lies past the count of one, so a reader that reads only the counted
            // entries never reaches its -1 offset and length.
            z.Write((byte)2); z.Write(-1); z.Write(-1);
            z.Write(bild.ToArray());
            return zeichnung.ToArray();
        }

        [Fact]
        public void RenderPreview_LiestDasBitmapAusDerZeichnung()
        {
            var renderer = new AutoCadPreviewRenderer();
            // Each run gets a fresh folder, so its two files never clash with those of other runs.
            string verzeichnis = Path.Combine(Path.GetTempPath(), "dwg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(verzeichnis);
            File.WriteAllBytes(Path.Combine(verzeichnis, "PLAN.DWG"), Zeichnung(Sentinel));
            // The .dxf holds the same bytes as the .dwg, so its null result below can only come
            // from its path.
            File.WriteAllBytes(Path.Combine(verzeichnis, "plan.dxf"), Zeichnung(Sentinel));

            // The extension is in upper case, and the path overload is expected to accept it.
            Bitmap ausDatei = renderer.RenderPreview(Path.Combine(verzeichnis, "PLAN.DWG"));
            Assert.Equal(new Size(4, 2), ausDatei.Size);
            // Die Datei ist danach wieder frei.
            new FileStream(Path.Combine(verzeichnis, "PLAN.DWG"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            Assert.Equal(new Size(4, 2), renderer.RenderPreview(new MemoryStream(Zeichnung(Sentinel))).Size);

            Assert.Null(renderer.RenderPreview(Path.Combine(verzeichnis, "plan.dxf")));
            // With sixteen zero bytes in place of Sentinel, the stream overload must also give
            // null.
            Assert.Null(renderer.RenderPreview(new MemoryStream(Zeichnung(new byte[16]))));
        }
    }
}
