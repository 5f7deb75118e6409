/*
 * Turns a row-major hit-or-miss mask into parallel arrays that hold the nonzero entries only,
 * giving each entry's offset from the chosen centre and its value, the form
 * ApplyHitOrMissTransform shifts by.
 */
using System.Linq;

namespace Algorithms.ImageProcessing
{
    public class HitOrMissMask
    {

        

        internal sbyte[] HitOrMissX { get; set; }
        internal sbyte[] HitOrMissY { get; set; }
        internal sbyte[] HitOrMiss { get; set; }
        internal int Width { get; set; }
        internal int Height { get; set; }

        public HitOrMissMask(sbyte[] hitmiss,int width,int xCenter, int yCenter)
        {
            Width = width;
            Height = hitmiss.Length / width;
            
            int count = hitmiss.Where(p => p != 0).Count();

            HitOrMissX = new sbyte[count];
            HitOrMissY = new sbyte[count];
            HitOrMiss = new sbyte[count];

            int index = 0;
            for (int i = 0; i < hitmiss.Length; i++)
            {
                if (hitmiss[i] != 0)
                {
                    // Offsets are relative to the centre; Disk1 centred at (1,1) gives (0,-1),
                    // (-1,0), (0,0), (1,0), (0,1) in that order.
                    HitOrMissX[index] = (sbyte)(i % width - xCenter);
                    HitOrMissY[index] = (sbyte)(i / width - yCenter);
                    HitOrMiss[index] = hitmiss[i];
                    index++;
                }
            }
        }

        /// <summary>
        /// A 3x3 cross: the centre and its four edge neighbours.
        /// </summary>
        public static byte[] Disk1 = new byte[] { 0, 1, 0, 
                                           1, 1, 1, 
                                           0, 1, 0 };
        
    }
}
