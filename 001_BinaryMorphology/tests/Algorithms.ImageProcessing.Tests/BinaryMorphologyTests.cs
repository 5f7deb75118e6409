/*
 * Tests each BinaryMorphology operation by loading a small text image, calling the operation and
 * comparing the rendered rows with the expected picture. Load and Rows convert between '#'/'.'
 * rows and the flat pixel array. The tests also pin down two edge rules: pixels off the image
 * count as clear, and the last pixel of a row is no neighbour of the next row's first pixel.
 */
using System.Linq;
using System.Numerics;
using Xunit;

namespace Algorithms.ImageProcessing.Tests
{
    public class BinaryMorphologyTests
    {
        /// <summary>
        /// With width 2 and centre (0,0) this mask covers a pixel and the one to its right.
        /// </summary>
        private static readonly byte[] Pair = new byte[] { 1, 1 };

        //'#' is a set pixel; built as MainWindow.buttonRefreshAlgo_Click does
        private static BinaryMorphology Load(params string[] rows)
        {
            bool[] image = string.Concat(rows).Select(p => p == '#').ToArray();
            return new BinaryMorphology(image, rows[0].Length, 1);
        }

        private static string[] Rows(bool[] image, int width)
        {
            // Integer division drops a trailing partial row.
            return Enumerable.Range(0, image.Length / width)
                .Select(y => new string(image.Skip(y * width).Take(width).Select(p => p ? '#' : '.').ToArray()))
                .ToArray();
        }

        [Fact]
        public void GetBoolArrayGivesBackThePackedImage()
        {
            var bm = Load("#..#", ".##.", "#...");

            Assert.Equal(new[] { "#..#", ".##.", "#..." }, Rows(bm.GetBoolArray(), 4));
        }

        [Fact]
        public void ErodeDisk1ClearsPixelsWithAClearFourNeighbour()
        {
            var bm = Load("####.", "####.", "####.");
            bm.ErodeDisk1();

            // Column 0 loses its pixels because the neighbour off the left edge counts as clear,
            // and column 3 because column 4 is clear.
            Assert.Equal(new[] { ".....", ".##..", "....." }, Rows(bm.GetBoolArray(), 5));
        }

        [Fact]
        public void DilateDisk1SetsTheFourNeighbours()
        {
            var bm = Load(".....", "..#..", ".....", "#....");
            bm.DilateDisk1();

            // The corner pixel can grow only up and right, since its other neighbours are off the
            // image.
            Assert.Equal(new[] { "..#..", ".###.", "#.#..", "##..." }, Rows(bm.GetBoolArray(), 5));
        }

        [Fact]
        public void GetPerimeterImageKeepsTheSetPixelsThatErosionClears()
        {
            var bm = Load("....", ".###", ".###", ".###");

            Assert.Equal(new[] { "....", ".###", ".#.#", ".###" }, Rows(bm.GetPerimeterImage(), 4));
        }

        [Fact]
        public void ErodeCountKeepsSetPixelsWithFewerClearNeighboursThanCount()
        {
            var bm = Load("###.", "###.", "###.", "....");
            // Trace: corner (0,0) has five off-image neighbours, and 5 is not below 4, so it
            // clears; edge pixel (1,0) has three, so it stays.
            bm.Erode(4);

            Assert.Equal(new[] { ".#..", "###.", ".#..", "...." }, Rows(bm.GetBoolArray(), 4));
        }

        [Fact]
        public void DilateCountSetsClearPixelsWithAtLeastCountSetNeighbours()
        {
            var bm = Load("#.#.", "....", "#...");
            // (1,1) has three set neighbours, (0,0), (2,0) and (0,2), so it is set; (1,0) has only
            // two.
            bm.Dilate(3);

            Assert.Equal(new[] { "#.#.", ".#..", "#..." }, Rows(bm.GetBoolArray(), 4));
        }

        [Fact]
        public void ErodeAndDilateWithAMaskPlaceItsCentreOnEachPixel()
        {
            var eroded = Load(".#..#", "###..");
            eroded.Erode(Pair, 2, 0, 0);
            var dilated = Load(".#..#", "###..");
            dilated.Dilate(Pair, 2, 0, 0);

            // Erosion keeps (0,1) because (1,1) is set and drops (2,1) because (3,1) is clear;
            // dilation also sets the pixel right of each set one.
            Assert.Equal(new[] { ".....", "##..." }, Rows(eroded.GetBoolArray(), 5));
            Assert.Equal(new[] { ".##.#", "####." }, Rows(dilated.GetBoolArray(), 5));
        }

        [Fact]
        public void OpenRemovesWhatTheMaskDoesNotFitAndCloseFillsGaps()
        {
            var opened = Load(".##.#..");
            opened.Open(Pair, 2, 0, 0);
            var closed = Load("##.##..");
            closed.Close(Pair, 2, 0, 0);

            Assert.Equal(new[] { ".##...." }, Rows(opened.GetBoolArray(), 7));
            Assert.Equal(new[] { "#####.." }, Rows(closed.GetBoolArray(), 7));
        }

        [Fact]
        public void HitOrMissSetsPixelsWhoseHitsAreSetAndMissesClear()
        {
            // Miss, hit, miss with centre (1,0) matches a set pixel whose left and right
            // neighbours are clear, the image edge included.
            var isolated = new HitOrMissMask(new sbyte[] { -1, 1, -1 }, 3, 1, 0);
            var bm = Load("##.#.", "#...#");
            bm.ApplyHitOrMissTransform(isolated);

            Assert.Equal(new[] { "...#.", "#...#" }, Rows(bm.GetBoolArray(), 5));

            //only misses: every pixel of an empty image is set
            var empty = Load("...", "...", "...");
            empty.ApplyHitOrMissTransform(new HitOrMissMask(new sbyte[] { -1 }, 1, 0, 0));

            Assert.Equal(new[] { "###", "###", "###" }, Rows(empty.GetBoolArray(), 3));
        }

        [Fact]
        public void HitOrMissOnAPackedImageReadsRowsOfWidthPlusPadding()
        {
            //3 wide with 1 padding: pixel (x, y) is bit 4y + 1 + x; set (0,0), (0,1) and (2,1)
            BigInteger input = (BigInteger.One << 1) | (BigInteger.One << 5) | (BigInteger.One << 7);
            var setAboveClear = new HitOrMissMask(new sbyte[] { 1, -1 }, 1, 0, 0);

            // The loaded image is empty; the pixels tested come from input.
            Load("...", "...").ApplyHitOrMissTransform(setAboveClear, ref input, out BigInteger output);

            // (0,0) fails because (0,1) below it is set; the bottom row passes, since below it
            // lies off the image.
            Assert.Equal((BigInteger.One << 5) | (BigInteger.One << 7), output);
        }

        [Fact]
        public void OutsideTheImageCountsAsClearAfterEveryOperation()
        {
            var bm = Load("###", "###", "###");
            // Dilation cannot grow past the edge, and the erosion after it treats that edge as
            // clear, so only the centre survives.
            bm.Close(HitOrMissMask.Disk1, 3, 1, 1);

            Assert.Equal(new[] { "...", ".#.", "..." }, Rows(bm.GetBoolArray(), 3));
        }

        [Fact]
        public void PaddingKeepsTheEndOfARowFromTouchingTheNextRow()
        {
            var disk = Load("..#", "...");
            disk.DilateDisk1();
            var majority = Load("..#", "...");
            majority.Dilate(1);

            Assert.Equal(new[] { ".##", "..#" }, Rows(disk.GetBoolArray(), 3));
            // Flat index 2 + 1 is (0,1), yet both results leave it clear.
            Assert.Equal(new[] { ".##", ".##" }, Rows(majority.GetBoolArray(), 3));
        }
    }
}
