using System;
using System.IO;
using System.Text;

namespace briredor.Tools
{
    /// <summary>
    /// EXIF tags read by the client.
    /// </summary>
    public enum ExifTags : ushort
    {
        Orientation = 0x0112
    }

    /// <summary>
    /// Reads tags of the first image directory of a JPEG's EXIF block.
    /// </summary>
    public class ExifReader : IDisposable
    {
        private readonly BinaryReader reader;
        private readonly long tiffStart;
        private readonly bool littleEndian;

        public ExifReader(Stream stream)
        {
            // leaveOpen is true, so disposing the reader leaves the caller's stream open.
            reader = new BinaryReader(stream, Encoding.ASCII, true);
            // A JPEG starts with the SOI marker FFD8, which is big-endian whatever the EXIF byte
            // order.
            if (ReadUShort(false) != 0xFFD8)
                throw new ExifLibException("File is not a valid JPEG");
            while (true)
            {
                if (reader.ReadByte() != 0xFF)
                    throw new ExifLibException("Unable to locate EXIF content");
                byte marker = reader.ReadByte();
                // The segment length is big-endian and counts its own two bytes. A length of 16
                // leaves 14 bytes to skip.
                int length = ReadUShort(false);
                if (marker == 0xE1 && Encoding.ASCII.GetString(reader.ReadBytes(6)) == "Exif\0\0")
                    break;
                if (marker == 0xE1)
                    length -= 6;
                // Reaching start-of-scan or end-of-image means the file holds no EXIF block.
                if (marker == 0xDA || marker == 0xD9)
                    throw new ExifLibException("Unable to locate EXIF content");
                stream.Seek(length - 2, SeekOrigin.Current);
            }
            // Every offset inside the TIFF block is counted from this position.
            tiffStart = stream.Position;
            // "II" means little-endian. Anything else is read as big-endian.
            littleEndian = Encoding.ASCII.GetString(reader.ReadBytes(2)) == "II";
            // Skips the TIFF check value that follows the byte order.
            ReadUShort(littleEndian);
            // Moves to the first directory. An offset of 8 lands straight after the 8-byte header.
            stream.Seek(tiffStart + ReadUInt(littleEndian), SeekOrigin.Begin);
        }

        /// <summary>
        /// The short value of tag in the first directory, or false with a null result when the
        /// directory does not hold it.
        /// </summary>
        public bool GetTagValue(ExifTags tag, out object result)
        {
            result = null;
            // The position is restored afterwards, so this method can be called again for another
            // tag.
            long directory = reader.BaseStream.Position;
            int count = ReadUShort(littleEndian);
            // Each entry is 12 bytes: tag 2, type 2, count 4, value 4.
            for (int i = 0; i < count; i++)
            {
                ushort id = ReadUShort(littleEndian);
                // Type and count are skipped, and the value is always read as a short.
                ReadUShort(littleEndian);
                ReadUInt(littleEndian);
                byte[] value = reader.ReadBytes(4);
                if (id == (ushort)tag)
                {
                    // The short is taken from the first two of the four value bytes. Little-endian
                    // 06 00 and big-endian 00 06 both give 6.
                    result = littleEndian ? (ushort)(value[0] | value[1] << 8) : (ushort)(value[0] << 8 | value[1]);
                    break;
                }
            }
            reader.BaseStream.Seek(directory, SeekOrigin.Begin);
            return result != null;
        }

        private ushort ReadUShort(bool little)
        {
            byte[] b = reader.ReadBytes(2);
            return little ? (ushort)(b[0] | b[1] << 8) : (ushort)(b[0] << 8 | b[1]);
        }

        private uint ReadUInt(bool little)
        {
            byte[] b = reader.ReadBytes(4);
            return little ? (uint)(b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24) : (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
