/*
 * Copies byte ranges out of a larger buffer into new arrays.
 */
using System;

namespace Solriro.Utility
{
    public class ByteHelper
    {
        public static byte[] GetSubArray(byte[] src, int startIndex, int count)
        {
            // Array.Copy throws if the range runs past src.
            byte[] dst = new byte[count];
            Array.Copy(src, startIndex, dst, 0, count);
            return dst;
        }
    
        /// <summary>
        /// Stops at the first zero byte within count: {0x41, 0x42, 0x00, 0x43} from index 0 with
        /// count 4 gives {0x41, 0x42}.
        /// </summary>
        public static byte[] GetSubArrayTruncateZero(byte[] src, int startIndex, int count)
        {
            int dstLength;
            for (dstLength = 0; dstLength < count; dstLength++)
            {
                if (src[startIndex + dstLength] == 0) break;
            }
            byte[] dst = new byte[dstLength];
            Array.Copy(src, startIndex, dst, 0, dstLength);
            return dst;
        }
    }
}
