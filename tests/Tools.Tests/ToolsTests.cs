/*
 * xUnit tests for the Tools helpers: file type detection from leading bytes, image decoding,
 * number and string reading and writing on streams, byte and stream conversion, SHA-1 hashing,
 * random replace patterns and root folder extraction. Each test builds its own streams and data,
 * so no state is shared between tests.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace General.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Each row pairs leading bytes with the expected extension. In the last rows, an empty
        /// array and a single byte both expect ".txt", and three bytes that include a control byte
        /// expect ".bin".
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x42, 0x4D, 0x00 }, ".bmp")]
        [InlineData(new byte[] { 0x47, 0x49, 0x46 }, ".gif")]
        [InlineData(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, ".png")]
        [InlineData(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, ".tiff")]
        [InlineData(new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, ".tiff")]
        [InlineData(new byte[] { 0xFF, 0xD8, 0xFF }, ".jpg")]
        [InlineData(new byte[] { 0x78, 0x9C, 0x01 }, ".z")]
        [InlineData(new byte[] { 0x52, 0x43, 0x53, 0x46 }, ".rcs")]
        [InlineData(new byte[] { 0x44, 0x44, 0x53, 0x20 }, ".dds")]
        [InlineData(new byte[] { 0x56, 0x41, 0x47, 0x70 }, ".vag")]
        [InlineData(new byte[] { 0x4D, 0x49, 0x47, 0x2E }, ".gim")]
        [InlineData(new byte[] { 0x2E, 0x47, 0x49, 0x4D }, ".gim")]
        [InlineData(new byte[] { 0x68, 0x69, 0x0D, 0x0A }, ".txt")]
        [InlineData(new byte[] { 0x68, 0x01, 0x69 }, ".bin")]
        [InlineData(new byte[] { }, ".txt")]
        [InlineData(new byte[] { 0x78 }, ".txt")]
        public void GetFileExtensionTellsTypeFromFirstBytes(byte[] Bytes, string Expected)
        {
            Assert.Equal(Expected, Tools.GetFileExtension(Bytes));
        }

        [Fact]
        public void GetBitmapDecodesPngBytes()
        {
            byte[] Bytes;
            // Builds a 3 x 2 PNG in memory with one coloured pixel, so decoding can be checked for
            // both the size and the exact ARGB value.
            using (Bitmap Source = new Bitmap(3, 2))
            {
                Source.SetPixel(2, 1, Color.FromArgb(255, 10, 200, 30));
                MemoryStream ms = new MemoryStream();
                Source.Save(ms, ImageFormat.Png);
                Bytes = ms.ToArray();
            }

            using (Bitmap Decoded = Tools.GetBitmap(Bytes))
            {
                Assert.Equal(3, Decoded.Width);
                Assert.Equal(2, Decoded.Height);
                Assert.Equal(Color.FromArgb(255, 10, 200, 30).ToArgb(), Decoded.GetPixel(2, 1).ToArgb());
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReadsAndWritesNumbersInChosenByteOrder(bool BigEndain)
        {
            // The instance holds the byte order used by ReadInt32, WriteInt32, ReadSingle,
            // WriteSingle and ReadIntAt. ReadBigEndainIntAt and ReadLittleEndainIntAt are static
            // and fixed to one order.
            Tools tools = new Tools(BigEndain);
            MemoryStream ms = new MemoryStream();
            tools.WriteInt32(ms, 0x01020304);
            tools.WriteSingle(ms, 1.5f);

            // The expected bytes come from BitConverter and are reversed when the mode is
            // big-endian.
            byte[] IntBytes = BitConverter.GetBytes(0x01020304);
            byte[] SingleBytes = BitConverter.GetBytes(1.5f);
            if (BigEndain)
            {
                Array.Reverse(IntBytes);
                Array.Reverse(SingleBytes);
            }
            byte[] Written = ms.ToArray();
            Assert.Equal(IntBytes, Written[0..4]);
            Assert.Equal(SingleBytes, Written[4..8]);

            // Rewinding lets the reads return the int from bytes 0..3 and the float from bytes
            // 4..7.
            ms.Seek(0, SeekOrigin.Begin);
            Assert.Equal(0x01020304, tools.ReadInt32(ms));
            Assert.Equal(1.5f, tools.ReadSingle(ms));

            // After the two reads the position is 8, so 77 is written at offsets 8..11. Seeking to
            // 2 before the reads at offset 8 checks that the "At" readers put the position back to
            // where it was.
            tools.WriteInt32(ms, 77);
            ms.Seek(2, SeekOrigin.Begin);
            Assert.Equal(77, tools.ReadIntAt(ms, 8));
            if (BigEndain)
                Assert.Equal(77, Tools.ReadBigEndainIntAt(ms, 8));
            else
                Assert.Equal(77, Tools.ReadLittleEndainIntAt(ms, 8));
            Assert.Equal(2, ms.Position);
        }

        [Fact]
        public void ReadsAndWritesStrings()
        {
            // "héllo" takes 6 UTF-8 bytes, followed by a zero byte at offset 6 and "world" from
            // offset 7. ReadString stops at the zero, and the second call reads "world" to the end
            // of the stream.
            MemoryStream ms = new MemoryStream();
            Tools.WriteStringToStream(ms, "héllo");
            ms.WriteByte(0);
            Tools.WriteStringToStream(ms, "world");

            ms.Seek(0, SeekOrigin.Begin);
            Assert.Equal("héllo", Tools.ReadString(ms));
            Assert.Equal("world", Tools.ReadString(ms));

            ms.Seek(0, SeekOrigin.Begin);
            // A byte count of 3 covers "h" (1 byte) plus "é" (2 bytes), which gives "hé".
            Assert.Equal("hé", Tools.ReadString(ms, 3));

            ms.Seek(4, SeekOrigin.Begin);
            Assert.Equal("world", Tools.ReadStringAt(ms, 7));
            Assert.Equal(4, ms.Position);

            MemoryStream utf16 = new MemoryStream();
            Tools.WriteUtf16StringToStream(utf16, "abc");
            // The output must match Encoding.Unicode byte for byte, so no preamble is written.
            Assert.Equal(Encoding.Unicode.GetBytes("abc"), utf16.ToArray());
        }

        [Fact]
        public void ConvertsBetweenBytesAndStreams()
        {
            // StreamToByte returns all five bytes even after a seek to 3, so the result does not
            // depend on the stream position.
            byte[] Bytes = new byte[] { 1, 2, 3, 4, 5 };
            MemoryStream ms = Tools.ByteToStream(Bytes);
            Assert.Equal(0, ms.Position);
            ms.Seek(3, SeekOrigin.Begin);
            Assert.Equal(Bytes, Tools.StreamToByte(ms));
        }

        [Fact]
        public void HashesDataWithSha1()
        {
            byte[] Data = Encoding.ASCII.GetBytes("abc");
            string Expected = Convert.ToHexString(SHA1.HashData(Data));
            // The full hash is 40 uppercase hex digits of SHA-1. The short hash is its first 8
            // characters in lower case.
            Assert.Matches("^[0-9A-F]{40}$", Tools.GenerateHash(Data));
            Assert.Equal(Expected, Tools.GenerateHash(Data));
            Assert.Equal(Expected.Substring(0, 8).ToLowerInvariant(), Tools.GenerateShortHash(Data));
        }

        [Fact]
        public void GenerateReplacePatternIsRandomHexInBraces()
        {
            string First = Tools.GenerateReplacePattern();
            // The pattern is "{{", 64 uppercase hex digits and "}}". Two calls are expected to
            // differ.
            Assert.Matches("^\\{\\{[0-9A-F]{64}\\}\\}$", First);
            Assert.NotEqual(First, Tools.GenerateReplacePattern());
        }

        [Theory]
        [InlineData("a/b/c.txt", "a")]
        [InlineData("c.txt", "c.txt")]
        public void GetRootFolderGivesFirstFolder(string Input, string Expected)
        {
            Assert.Equal(Expected, Tools.GetRootFolder(Input));
        }
    }
}
