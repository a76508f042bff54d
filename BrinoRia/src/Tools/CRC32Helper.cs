/*
 * Computes a 32-bit CRC over a byte buffer: ByteToUInt32 packs the bytes into 32-bit words,
 * zero-padding the last one, and Cal_CRC folds those words through the shared polynomial, most
 * significant bit first.
 */
using System;

namespace BrinoRia.Tools
{
    internal class CRC32Helper
    {
        /// <summary>
        /// Shared and mutable; every Cal_CRC call reads it, so changing it changes all later
        /// checksums.
        /// </summary>
        public static uint dwPolynomial = 0x04c11db7;
        public static uint Cal_CRC(uint[] ptr)
        {
            int DataBufferLength = ptr.Length;
            uint i, xbit, data;
            // An empty array skips the loop and returns this starting value unchanged.
            uint CRC32 = 0xFFFFFFFF;
            uint index = 0;
            while (DataBufferLength > 0)
            {
                DataBufferLength--;
                xbit = (uint)1 << 31;
                data = ptr[index++];
                for (i = 0; i < 32; i++)
                {
                    if ((CRC32 & 0x80000000) != 0)
                    {
                        CRC32 <<= 1;
                        CRC32 ^= dwPolynomial;
                    }
                    else CRC32 <<= 1;
                    // Together with the shift above, the polynomial is applied only when the
                    // register's old top bit and the current data bit differ, since two XORs
                    // cancel.
                    if ((data & xbit) != 0) CRC32 ^= dwPolynomial;
                    xbit >>= 1;
                }
            }
            return CRC32;
        }

        /// <summary>
        /// 如果需要，在数组尾部自动补0以保证数组长度为4的倍数
        /// </summary>
        /// <param name="arr">读取的byte数组</param>
        /// <returns></returns>
        public static uint[] ByteToUInt32(byte[] arr)
        {
            if (arr == null) return null;
            // Example: 6 bytes give 2 words; the second is built from bytes 4 and 5 followed by
            // two zero bytes.
            var tempLength = (arr.Length % 4 == 0) ? arr.Length / 4 : arr.Length / 4 + 1;
            var array = new uint[tempLength];
            for (var i = 0; i < tempLength; i++)
            {
                var index = 4 * i;
                var byteTemp = new byte[4];
                var length = arr.Length - index < 4 ? arr.Length - index : 4;
                Array.Copy(arr, 4 * i, byteTemp, 0, length);
                // BitConverter reads the 4 bytes in the machine's byte order.
                array[i] = BitConverter.ToUInt32(byteTemp, 0);
            }
            return array;
        }
    }
}
