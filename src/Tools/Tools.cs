/*
 * Helpers for a binary file tool: writing strings, converting between byte arrays and streams,
 * guessing a file extension from leading bytes, hashing, and reading or writing 32-bit ints and
 * floats in either byte order. Static readers share the rule that a stream's position advances by
 * what they read. The "At" variants seek to an absolute offset and then restore the caller's
 * position. Instances carry one byte-order flag, and their Int32/Single methods route to the
 * matching static little- or big-endian helper.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace General
{
    public class Tools
    {
        /// <summary>
        /// Leading-byte signatures compared by GetFileExtension; a prefix only matches when the
        /// input has at least as many bytes as the signature, since Take returns fewer otherwise.
        /// </summary>
        public static byte[] bmp = Encoding.ASCII.GetBytes("BM");
        public static byte[] gif = Encoding.ASCII.GetBytes("GIF");
        public static byte[] png = new byte[] { 0x89, 0x50, 0x4E, 0x47 };

        public static byte[] tiff = new byte[] { 0x49, 0x49, 0x2A };
        public static byte[] tiff2 = new byte[] { 0x4D, 0x4D, 0x00, 0x2A };
        public static byte[] jpeg = new byte[] { 0xff, 0xd8, 0xff };

        /// <summary>
        /// One shared generator for the whole process, seeded from a fresh Guid's hash so separate
        /// runs produce different sequences.
        /// </summary>
        public static Random rng = new Random(Guid.NewGuid().GetHashCode());

        /// <summary>
        /// Chooses the byte order used by the instance methods WriteInt32, WriteSingle, ReadInt32,
        /// ReadSingle and ReadIntAt.
        /// </summary>
        public bool BigEndain;

        public Tools(bool bigEndain)
        {
            BigEndain = bigEndain;
        }

        public static void WriteStringToStream(Stream s, string str)
        {
            Byte[] Data = Encoding.UTF8.GetBytes(str);
            s.Write(Data, 0, Data.Length);
        }

        public static void WriteUtf16StringToStream(Stream s, string str)
        {
            Byte[] Data = Encoding.Unicode.GetBytes(str);
            s.Write(Data, 0, Data.Length);
        }

        /// <summary>
        /// The stream is rewound after filling so callers read from the first byte.
        /// </summary>
        public static MemoryStream ByteToStream(byte[] Array)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(Array,0, Array.Length);
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        /// <summary>
        /// Seeks to the start first, so the stream's current position does not matter; the length
        /// is cast to int.
        /// </summary>
        public static byte[] StreamToByte(Stream stream)
        {
            int Length = (int)stream.Length;
            byte[] Bytes = new byte[Length];
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(Bytes, 0, Length);
            return Bytes;
        }

        /// <summary>
        /// 32 random bytes become 64 uppercase hex characters with dashes removed, wrapped in
        /// double braces, for 68 characters in total.
        /// </summary>
        public static string GenerateReplacePattern()
        {
            byte[] Bytes = new byte[32];
            rng.NextBytes(Bytes);
            return "{{" + BitConverter.ToString(Bytes).Replace("-", "") + "}}";
        }

        /// <summary>
        /// Checks run in order and the first match wins, so the fixed signatures are tested before
        /// the zlib, magic-string and text checks. Empty input matches nothing, decodes to an empty
        /// string with no control characters, and so returns ".txt".
        /// </summary>
        public static string GetFileExtension(byte[] Bytes)
        {
            if (bmp.SequenceEqual(Bytes.Take(bmp.Length)))
                return ".bmp";

            if (gif.SequenceEqual(Bytes.Take(gif.Length)))
                return ".gif";

            if (png.SequenceEqual(Bytes.Take(png.Length)))
                return ".png";

            if (tiff.SequenceEqual(Bytes.Take(tiff.Length)))
                return ".tiff";

            if (tiff2.SequenceEqual(Bytes.Take(tiff2.Length)))
                return ".tiff";

            if (jpeg.SequenceEqual(Bytes.Take(jpeg.Length)))
                return ".jpg";

            if (IsZlib(Bytes))
                return ".z";

            if (IsRcf(Bytes))
                return ".rcs";

            if (IsDDS(Bytes))
                return ".dds";

            if (IsVAG(Bytes))
                return ".vag";

            if (IsGim(Bytes))
                return ".gim";

            // Text is the fallback only when the whole buffer, decoded as UTF-8, has no control
            // characters other than CR and LF; a tab or NUL makes it ".bin".
            if (!HasBinaryContent(Encoding.UTF8.GetString(Bytes)))
                return ".txt";

            return ".bin";
        }

        /// <summary>
        /// ReadString stops at the first zero byte, so for example "VA\0G" yields "VA" and fails.
        /// </summary>
        public static bool IsVAG(byte[] Bytes)
        {
            if (ReadString(ByteToStream(Bytes), 4).StartsWith("VAG"))
                return true;
            else
                return false;
        }

        public static bool IsDDS(byte[] Bytes)
        {
            if (ReadString(ByteToStream(Bytes), 4).StartsWith("DDS"))
                return true;
            else
                return false;
        }

        public static bool IsRcf(byte[] Bytes)
        {
            // The limit is 5 but only the first four characters must be "RCSF".
            if (ReadString(ByteToStream(Bytes), 5).StartsWith("RCSF"))
                return true;
            else
                return false;
        }

        public static bool IsGim(byte[] Bytes)
        {
            string Magic = ReadString(ByteToStream(Bytes), 4);
            // Accepts either "MIG" at the start or "GIM" at the end of the first four characters,
            // for example "MIG." or ".GIM".
            if (Magic.StartsWith("MIG") || Magic.EndsWith("GIM"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Needs at least two bytes; only the three listed second bytes are accepted after 0x78.
        /// </summary>
        public static bool IsZlib(byte[] Bytes)
        {
            // 78 01 - No Compression/low
            // 78 9C - Default Compression
            // 78 DA - Best Compression

            if (Bytes.Length > 1 && Bytes[0] == 0x78)
            {
                if (Bytes[1] == 0x01)
                    return true;
                if (Bytes[1] == 0x9C)
                    return true;
                if (Bytes[1] == 0xDA)
                    return true;
            }
            return false;
        }

        public static Bitmap GetBitmap(byte[] BitmapBytes)
        {
            // The stream is handed to the Bitmap and not disposed here.
            MemoryStream ms = ByteToStream(BitmapBytes);
            return new Bitmap(ms);
        }

        /// <summary>
        /// Saving and restoring Position lets a caller read a string elsewhere without losing its
        /// place in a sequential parse; location is measured from the stream's start.
        /// </summary>
        public static string ReadStringAt(Stream ms, int location)
        {
            long originalPos = ms.Position;
            ms.Seek(location, SeekOrigin.Begin);
            string value = ReadString(ms);
            ms.Seek(originalPos, SeekOrigin.Begin);
            return value;
        }

        public static int ReadLittleEndainIntAt(Stream ms, int location)
        {
            long originalPos = ms.Position;
            ms.Seek(location, SeekOrigin.Begin);
            int value = ReadLittleEndainInt(ms);
            ms.Seek(originalPos, SeekOrigin.Begin);
            return value;
        }

        public int ReadIntAt(Stream ms, int location)
        {
            long originalPos = ms.Position;
            ms.Seek(location, SeekOrigin.Begin);
            int value = ReadInt32(ms);
            ms.Seek(originalPos, SeekOrigin.Begin);
            return value;
        }

        /// <summary>
        /// Invalid UTF-8 is decoded as U+FFFD, which is not a control character, so it does not by
        /// itself mark content as binary.
        /// </summary>
        public static bool HasBinaryContent(string content)
        {
            return content.Any(ch => char.IsControl(ch) && ch != '\r' && ch != '\n');
        }

        public void WriteInt32(Stream ms, Int32 val)
        {
            if (BigEndain)
                WriteBigEndainInt(ms, val);
            else
                WriteLittleEndainInt(ms, val);
        }
        public void WriteSingle(Stream ms, float val)
        {
            if (BigEndain)
                WriteBigEndainSingle(ms, val);
            else
                WriteLittleEndainSingle(ms, val);
        }

        public int ReadInt32(Stream ms)
        {
            if (BigEndain)
                return ReadBigEndainInt(ms);
            else
                return ReadLittleEndainInt(ms);
        }
        public float ReadSingle(Stream ms)
        {
            if (BigEndain)
                return ReadBigEndainSingle(ms);
            else
                return ReadLittleEndainSingle(ms);
        }

        public static int ReadBigEndainIntAt(Stream ms, int location)
        {
            long originalPos = ms.Position;
            ms.Seek(location, SeekOrigin.Begin);
            int value = ReadBigEndainInt(ms);
            ms.Seek(originalPos, SeekOrigin.Begin);
            return value;
        }

        /// <summary>
        /// Reversing the four bytes before BitConverter turns stored big-endian order into the
        /// order BitConverter reads; for example the bytes 00 00 00 01 read as the int 1.
        /// </summary>
        public static float ReadBigEndainSingle(Stream ms)
        {
            byte[] Bytes = new byte[4];
            ms.Read(Bytes, 0, 4);
            Bytes = Bytes.Reverse().ToArray();
            return BitConverter.ToSingle(Bytes, 0);
        }

        public static float ReadLittleEndainSingle(Stream ms)
        {
            byte[] Bytes = new byte[4];
            ms.Read(Bytes, 0, 4);
            return BitConverter.ToSingle(Bytes, 0);
        }

        public static void WriteLittleEndainSingle(Stream ms, float val)
        {
            byte[] Bytes = BitConverter.GetBytes(val);
            ms.Write(Bytes, 0, Bytes.Length);
        }

        public static void WriteBigEndainSingle(Stream ms, float val)
        {
            byte[] Bytes = BitConverter.GetBytes(val);
            Bytes = Bytes.Reverse().ToArray();
            ms.Write(Bytes, 0, Bytes.Length);
        }

        public static void WriteLittleEndainInt(Stream ms, Int32 val)
        {
            byte[] Bytes = BitConverter.GetBytes(val);
            ms.Write(Bytes, 0, Bytes.Length);
        }

        public static void WriteBigEndainInt(Stream ms, Int32 val)
        {
            byte[] Bytes = BitConverter.GetBytes(val);
            Bytes = Bytes.Reverse().ToArray();
            ms.Write(Bytes, 0, Bytes.Length);
        }

        public static int ReadLittleEndainInt(Stream ms)
        {
            byte[] Bytes = new byte[4];
            ms.Read(Bytes, 0, 4);
            return BitConverter.ToInt32(Bytes, 0);
        }

        public static int ReadBigEndainInt(Stream ms)
        {
            byte[] Bytes = new byte[4];
            ms.Read(Bytes, 0, 4);
            Bytes = Bytes.Reverse().ToArray();
            return BitConverter.ToInt32(Bytes, 0);
        }

        /// <summary>
        /// Strips one directory level per pass until GetDirectoryName gives null or empty. For
        /// "a/b/c.txt" the passes give "a/b", then "a", then "", so "a" is returned; for a rooted
        /// path the root itself is returned.
        /// </summary>
        public static string GetRootFolder(string path)
        {
            while (true)
            {
                string temp = Path.GetDirectoryName(path);
                if (String.IsNullOrEmpty(temp))
                    break;
                path = temp;
            }
            return path;
        }

        public static string GenerateHash(byte[] Data)
        {
            // SHA-1 gives 20 bytes, which become 40 hex characters.
            return BitConverter.ToString(SHA1.Create().ComputeHash(Data)).Replace("-", "").ToUpper();
        }

        public static string GenerateShortHash(byte[] Data)
        {
            // Keeps the first 4 digest bytes and reverses them. On a little-endian host ToInt32
            // then rebuilds them in digest order: a digest starting AB CD EF 01 gives "abcdef01".
            // X8 pads the result to eight digits.
            byte[] Output = SHA1.Create().ComputeHash(Data);
            byte[] hash = new byte[4];
            Array.Copy(Output, 0, hash, 0, hash.Length);
            hash = hash.Reverse().ToArray();
            return BitConverter.ToInt32(hash, 0).ToString("X8").ToLowerInvariant();
        }

        /// <summary>
        /// Reads until a zero byte, end of stream, or limit bytes have been collected; the default
        /// -1 never equals length, so it means no limit. A terminating zero is consumed. When the
        /// limit is hit, the byte read for that check is also consumed without being kept.
        /// </summary>
        public static string ReadString(Stream ms, int limit = -1)
        {
            int data;
            int length = 0;
            MemoryStream temp = new MemoryStream();
            while ((data = ms.ReadByte()) != 0 && data != -1)
            {
                if (length == limit) {
                    break;
                }
                temp.WriteByte((byte)data);
                length++;
            }
            Byte[] outputValue = temp.ToArray();
            return Encoding.UTF8.GetString(outputValue);
        }
    }
}
