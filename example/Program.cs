/*
 * Reads each file named on the command line into memory and prints its name, the type detected
 * from its bytes, its full and short hash and, for image types, its pixel size. With no arguments
 * it prints usage and exits.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace General
{
    class Program
    {
        /// <summary>
        /// Only these detected extensions are decoded into a Bitmap; any other type prints no size
        /// line.
        /// </summary>
        static string[] ImageExtensions = new string[] { ".bmp", ".gif", ".png", ".tiff", ".jpg" };

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- FILE...");
                return;
            }

            foreach (string path in args)
            {
                byte[] Bytes = File.ReadAllBytes(path);
                string extension = Tools.GetFileExtension(Bytes);
                Console.WriteLine(Path.GetFileName(path));
                Console.WriteLine("  type:       " + extension);
                Console.WriteLine("  hash:       " + Tools.GenerateHash(Bytes));
                Console.WriteLine("  short hash: " + Tools.GenerateShortHash(Bytes));
                if (ImageExtensions.Contains(extension))
                {
                    // Bitmap is IDisposable, so the using block frees each decoded image before
                    // the next file is read.
                    using (Bitmap bmp = Tools.GetBitmap(Bytes))
                        Console.WriteLine("  size:       " + bmp.Width + " x " + bmp.Height);
                }
            }
        }
    }
}
