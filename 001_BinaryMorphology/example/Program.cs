/*
 * Reads a text image from the file named by the first argument, with '#' for a set pixel, runs the
 * operation named by the second argument on it and prints the result as rows of '#' and '.'. The
 * minority and majority operations also take a neighbour count from the third argument.
 */
using System.IO;
using System.Linq;

namespace Algorithms.ImageProcessing.Example
{
    /// <summary>
    /// Applies one of the demo's operations to a text image: '#' is a set pixel, one row a line
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string[] rows = File.ReadAllLines(args[0]);
            // Every row should have this width, because the rows are joined into one flat array
            // and the output is cut back into rows every width pixels.
            int width = rows[0].Length;

            bool[] original = string.Concat(rows).Select(p => p == '#').ToArray();
            BinaryMorphology bm = new BinaryMorphology(original, width, 1);

            bool[] result = null;

            switch (args[1])
            {
                case "erode":
                    bm.ErodeDisk1();
                    result = bm.GetBoolArray();
                    break;
                case "dilate":
                    bm.DilateDisk1();
                    result = bm.GetBoolArray();
                    break;
                case "perimeter":
                    result = bm.GetPerimeterImage();
                    break;
                case "minority":
                    bm.Erode(int.Parse(args[2]));
                    result = bm.GetBoolArray();
                    break;
                case "majority":
                    bm.Dilate(int.Parse(args[2]));
                    result = bm.GetBoolArray();
                    break;
            }

            for (int i = 0; i < result.Length; i += width)
            {
                System.Console.WriteLine(new string(result.Skip(i).Take(width).Select(p => p ? '#' : '.').ToArray()));
            }
        }
    }
}
