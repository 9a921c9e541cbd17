/*
 * Extracts the preview bitmap embedded in an AutoCAD drawing. The path overload filters by
 * extension and passes the open file to the stream overload. That overload follows an index
 * position in the header, finds a bitmap entry and puts a file header in front of its bytes so
 * Bitmap can decode them. Failures return null instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Daten;

namespace Logik.Basis.Dms.PreviewRenderer
{
    public class AutoCadPreviewRenderer : IPreviewRenderer
    {
        public Bitmap RenderPreview(string DateiPfad)
        {
            // Windows file names ignore case, so ".DWG" counts as well.
            if (!string.Equals(Path.GetExtension(DateiPfad), ".dwg", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                // FileShare.ReadWrite lets the file be read while another program has it open for
                // writing. The bitmap is built from a copy of the bytes, so the file is closed afterwards.
                using (var stream = new FileStream(DateiPfad, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return RenderPreview(stream);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Aus der Datei " + DateiPfad + " konnte keine AutoCAD-Preview erstellt werden.", e.ToString());
                return null;
            }
        }

        public Bitmap RenderPreview(Stream Stream)
        {
            try
            {
                // The reader is never disposed, so the caller's stream stays open; the path
                // overload closes it with its using block.
                BinaryReader _Reader = new BinaryReader(Stream);

                // The int32 at offset 0x0D is used as the absolute position of the image index.
                _Reader.BaseStream.Seek(0x0D, SeekOrigin.Begin);

                int _PosImageIndex = _Reader.ReadInt32();

                _Reader.BaseStream.Seek(_PosImageIndex, SeekOrigin.Begin);

                byte[] _ImageTypText = new byte[] { 0x1F, 0x25, 0x6D, 0x07, 0xD4, 0x36, 0x28, 0x28, 0x9d, 0x57, 0xca, 0x3f, 0x9d, 0x44, 0x10, 0x2b };

                // If these 16 bytes differ from the sentinel above, there is no usable index and
                // the method returns null.
                byte[] _ImageType = _Reader.ReadBytes(16);

                if (_ImageTypText.SequenceEqual(_ImageType))
                {
                    UInt32 _OverallSize = _Reader.ReadUInt32();

                    // This is a single byte, so at most 255 entries are scanned.
                    byte _ImageCount = _Reader.ReadByte();

                    int _ImagePos = 0;
                    int _ImageSize = 0;

                    bool _BitmapTrouve = false;
                    for (int i = 0; i < _ImageCount; i++)
                    {
                        // Types 1 and 3 are read only to step past their two int32 fields. An
                        // unknown type consumes just its type byte. If several type-2 entries
                        // occur, the last one wins.
                        byte _ImageHeaderType = _Reader.ReadByte();

                        switch (_ImageHeaderType)
                        {
                            case 0x01:
                                {
                                    int iHeaderStart = _Reader.ReadInt32();

                                    int iHeaderSize = _Reader.ReadInt32();

                                    break;
                                }
                            case 0x02:
                                {
                                    _ImagePos = _Reader.ReadInt32();
                                    _ImageSize = _Reader.ReadInt32();

                                    _BitmapTrouve = true;
                                    break;
                                }

                            case 0x03:
                                {
                                    int iWMFStart = _Reader.ReadInt32();
                                    int iWMFSize = _Reader.ReadInt32();

                                    break;
                                }
                        }
                    }

                    if (_BitmapTrouve)
                    {
                        // Entries that point outside the stream are rejected. The sum is taken as
                        // long so two large ints cannot overflow. Example: position 100, size 50
                        // and length 140 give 150 > 140, so the result is null.
                        if (_ImagePos < 0 || _ImageSize < 0 || (long)_ImagePos + _ImageSize > _Reader.BaseStream.Length)
                        {
                            return null;
                        }

                        _Reader.BaseStream.Seek(_ImagePos, SeekOrigin.Begin);

                        // The stored data has no 14-byte file header, so the buffer reserves those
                        // bytes in front and the data is copied in at offset 14.
                        byte[] _MyImageArray = new byte[_ImageSize + 14];

                        _MyImageArray[0] = 0x42;
                        _MyImageArray[1] = 0x4D;

                        _MyImageArray[10] = 0x36;
                        _MyImageArray[11] = 0x04;

                        byte[] _ImageData = _Reader.ReadBytes(_ImageSize);

                        _ImageData.CopyTo(_MyImageArray, 14);

                        return new Bitmap(new System.IO.MemoryStream(_MyImageArray));
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception x)
            {
                // Parse errors are reported here and turned into null.
                VerweisManager.SendException(x);
                return null;
            }
        }
    }
}
