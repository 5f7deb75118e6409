/*
 * Holds a binary image as one non-negative BigInteger with a bit per pixel. Rows sit Width apart,
 * each after Padding clear bits, so a neighbour at (dx, dy) is a shift by Width*dy + dx. Every
 * result is ANDed with ImageMask, so padding and everything beyond the image stay clear and read
 * as background. Mask erosion and dilation run through the hit-or-miss transform, while the
 * count-based Erode and Dilate use a bitwise sorting network over the eight neighbours. Public
 * overloads overwrite PackedImage, and GetBoolArray unpacks it to an unpadded boolean array.
 */
using System.Collections;
using System.Linq;
using System.Numerics;


namespace Algorithms.ImageProcessing
{
    public class BinaryMorphology
    {
        //0 => don't care
        //1 => hit pixels activated
        //-1 => miss pixels activated
        


        #region Symmetric Morphological Operations


        private BigInteger PackedImage;
        private BigInteger ImageMask;
        private bool[] BinaryInput { get; set; }
        private int Width { get; set; }
        private int Height { get; set; }
        /// <summary>
        /// Padding must be at least the largest horizontal mask offset (1 for the count-based
        /// operations), or shifts wrap into the neighbouring row.
        /// </summary>
        private int Padding { get; set; }

        public BinaryMorphology(bool[] image, int width, int padding)
        {

            Width = width + padding;
            int height = image.Length / width;
            Height = height;

            Padding = padding;

            // The trailing Padding cells act as the last row's right-hand padding, as each
            // following row's leading padding does for the rows above it.
            BinaryInput = new bool[Width * Height + Padding];

            for (int i = 0; i < height; i++)
            {
                // Buffer.BlockCopy counts bytes, and a bool is one byte, so byte and element
                // counts match. Row i starts at i*Width + Padding; with width 4 and padding 1, row
                // 1 fills cells 6 to 9.
                System.Buffer.BlockCopy(image, i * width, BinaryInput, i * Width + Padding, width);
            }


            var input = new BitArray(BinaryInput);
            // The extra byte keeps the top bit of the last byte clear, so BigInteger reads the
            // little-endian bytes as a non-negative value; BitArray puts cell k in byte k/8,
            // lowest bit first.
            byte[] bytes = new byte[(BinaryInput.Length >> 3) + 1];
            input.CopyTo(bytes, 0);
            PackedImage = new BigInteger(bytes);

            //the image pixels without the padding, so that what falls outside stays clear
            var inside = new BitArray(BinaryInput.Length);
            for (int i = 0; i < height * width; i++)
            {
                inside[i / width * Width + Padding + i % width] = true;
            }
            byte[] insideBytes = new byte[bytes.Length];
            inside.CopyTo(insideBytes, 0);
            ImageMask = new BigInteger(insideBytes);
        }

        /// <summary>
        /// Shifting right by Width*dy + dx brings the neighbour at (dx, dy) onto each pixel's bit,
        /// and BigInteger shifts the other way for a negative count. hit starts as all ones, so it
        /// becomes the AND over the hit offsets, and miss is the OR over the miss offsets. With
        /// Disk1 as hits, pixel p survives only when p, p±1 and p±Width are all set.
        /// </summary>
        public void ApplyHitOrMissTransform(HitOrMissMask hmMask, ref BigInteger input, out BigInteger output)
        {
            var hit = BigInteger.MinusOne;
            var miss = BigInteger.Zero;

            for (int i = 0; i < hmMask.HitOrMiss.Length; i++)
            {
                if (hmMask.HitOrMiss[i] > 0)
                {
                    hit &= input >> (Width * hmMask.HitOrMissY[i] + hmMask.HitOrMissX[i]);
                }
            }

            for (int i = 0; i < hmMask.HitOrMiss.Length; i++)
            {
                if (hmMask.HitOrMiss[i] < 0)
                {
                    miss |= input >> (Width * hmMask.HitOrMissY[i] + hmMask.HitOrMissX[i]);
                }
            }


            // Masking keeps padding clear, which later shifts rely on to read outside pixels as
            // background.
            output = (hit & ~miss) & ImageMask;
        }

        public void ApplyHitOrMissTransform(HitOrMissMask hmMask)
        {
            // Passing PackedImage as both ref and out replaces the stored image with the result.
            ApplyHitOrMissTransform(hmMask, ref PackedImage, out PackedImage);
        }

        private void Erode(byte[] mask, int width, int xCenter, int yCenter, ref BigInteger input, out BigInteger output)
        {
            // Each nonzero entry becomes a hit, so a pixel stays only where the mask, centred on
            // it, lies wholly on set pixels.
            var hm = mask.Select(p => p == 0 ? (sbyte)0 : (sbyte)1).ToArray();

            var hmMask = new HitOrMissMask(hm,width, xCenter, yCenter);

            ApplyHitOrMissTransform(hmMask, ref input, out output);
        }

        public void Erode(byte[] mask, int width, int xCenter, int yCenter)
        {
            Erode(mask,width,xCenter,yCenter,ref PackedImage,out PackedImage);
        }

        private void ErodeDisk1(ref BigInteger input, out BigInteger output)
        {
            var disk1 = HitOrMissMask.Disk1;
            Erode(disk1, 3, 1, 1,ref input, out output);
        }

        public void ErodeDisk1()
        {
            ErodeDisk1(ref PackedImage, out PackedImage);
        }

        private void Dilate(byte[] mask, int width, int xCenter, int yCenter, ref BigInteger input, out BigInteger output)
        {
            //the mask is reflected, so that each set pixel stamps the mask around it at its centre
            var hm = mask.Reverse().Select(p => p == 0 ? (sbyte)0 : (sbyte)-1).ToArray();
            // Reversing a row-major array rotates it 180 degrees, so the centre moves to
            // (width-1-xCenter, rows-1-yCenter). A 3-wide, 3-row mask centred at (0,0) gets centre
            // (2,2). This assumes the mask length is a multiple of width.
            var hmMask = new HitOrMissMask(hm, width, width - 1 - xCenter, mask.Length / width - 1 - yCenter);
            ApplyHitOrMissTransform(hmMask, ref input, out output);
            // With only miss entries, the transform marks pixels with no reflected neighbour set,
            // and inverting within ImageMask leaves those with at least one, which is the
            // dilation.
            output = ~output & ImageMask;
        }

        public void Dilate(byte[] mask, int width, int xCenter, int yCenter)
        {
            Dilate(mask, width, xCenter, yCenter,ref PackedImage,out PackedImage);
        }

        private void DilateDisk1(ref BigInteger input, out BigInteger output)
        {
            var disk1 = HitOrMissMask.Disk1;
            Dilate(disk1, 3, 1, 1,ref input,out output);
        }

        public void DilateDisk1()
        {
            DilateDisk1(ref PackedImage, out PackedImage);
        }

        /// <summary>
        /// Erosion then dilation with the same mask removes features the mask cannot fit inside.
        /// </summary>
        public void Open(byte[] mask, int width, int xCenter, int yCenter)
        {
            Erode(mask, width, xCenter, yCenter);
            Dilate(mask, width, xCenter, yCenter);
        }

        /// <summary>
        /// Dilation then erosion fills gaps too small for the mask.
        /// </summary>
        public void Close(byte[] mask, int width, int xCenter, int yCenter)
        {
            Dilate(mask, width, xCenter, yCenter);
            Erode(mask, width, xCenter, yCenter);
        }

        #endregion

        #region Asymmetric Morphological Operations


        public bool[] GetPerimeterImage()
        {
            BigInteger erode,perim; 

            // The erosion goes into a local, so PackedImage is unchanged. The perimeter is the set
            // pixels that have a 4-neighbour clear or outside the image.
            ErodeDisk1(ref PackedImage,out erode);

            perim = PackedImage & ~erode;

            return GetBoolArray(perim);
        }

        private bool[] GetBoolArray(BigInteger image)
        {

            bool[] pixels = new bool[(Width - Padding) * Height];

            //writing out the output
            byte[] imageBytes = image.ToByteArray();
            var output = new BitArray(imageBytes);
            bool[] outputBits = new bool[imageBytes.Length * 8];

            output.CopyTo(outputBits, 0);

            for (int i = 0; i < Height; i++)
            {
                
                // start indexes the unpadded output row, and the source row begins at i*Width +
                // Padding, past its padding.
                int start = i * (Width - Padding);

                int count = System.Math.Max(0, System.Math.Min(pixels.Length,start + Width - Padding) - start);
                // ToByteArray drops high zero bytes, so outputBits can end before the last rows;
                // this clamp stops there and leaves those pixels false.
                count = System.Math.Min(count, outputBits.Length - (i * Width + Padding));

                if(count > 0)
                    System.Buffer.BlockCopy(outputBits, i * Width +Padding, pixels, start, count);

            }

            return pixels;
            
        }

        public bool[] GetBoolArray()
        {
            return GetBoolArray(PackedImage);
        }

        #endregion



        public void Erode(int count)
        {
            
            Erode(ref PackedImage, out PackedImage, count);
        }

        /// <summary>
        /// count runs from 1 to 8: shifts[8-count] marks pixels with at least 9-count set
        /// neighbours. With count 1 a pixel stays only if all eight neighbours are set; with count
        /// 8 one set neighbour is enough. Other values index outside the array.
        /// </summary>
        private void Erode(ref BigInteger imageIn, out BigInteger imageOut, int count)
        {
            var shifts = GetSortedNeighborhoodBits(ref imageIn, count);

            imageOut = imageIn & shifts[8 - count];
        }

        public void Dilate(int count)
        {
            Dilate(ref PackedImage, out PackedImage, count);
        }

        private void Dilate(ref BigInteger imageIn, out BigInteger imageOut, int count)
        {
            var shifts = GetSortedNeighborhoodBits(ref imageIn, count);

            // A clear pixel becomes set when at least count of its eight neighbours are set, so
            // count 1 gives ordinary 3x3 dilation.
            imageOut = (imageIn | shifts[count - 1]) & ImageMask;
        }

        /// <summary>
        /// Returns eight images in which shifts[k] has a bit set where at least k+1 of that pixel's
        /// eight neighbours are set.
        /// </summary>
        private BigInteger[] GetSortedNeighborhoodBits(ref BigInteger imageIn, int count)
        {


            BigInteger temp;
            BigInteger[] shifts = new BigInteger[8];
            int index = 0;
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -Width; y <= Width; y += Width)
                {
                    if (x != 0 || y != 0)
                    {
                        // A left shift by x+y brings the neighbour at offset -(x+y) onto each bit,
                        // and the centre is skipped.
                        shifts[index] = imageIn << (x + y);
                        index++;
                    }
                }
            }

            // Seven bubble-sort passes of compare-exchange run bitwise on every pixel at once: AND
            // keeps the smaller bit and OR the larger, so each pixel's eight neighbour bits end
            // sorted with ones first. Three set neighbours leave that pixel's bit set in shifts[0]
            // to shifts[2] only.
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 7; j++)
                {
                    temp = shifts[j + 1];
                    shifts[j + 1] = shifts[j + 1] & shifts[j];
                    shifts[j] = shifts[j] | temp;
                }
            }

            return shifts;
        }

    }
}
