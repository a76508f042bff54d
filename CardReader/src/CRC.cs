/*
 * Computes a 32-bit CRC over command bytes and caches its byte form. CalSendBufCRC pads the input
 * with zeros to whole four-byte words, reads each word with BitConverter in host byte order, and
 * shifts its bits into a register, most significant bit first. GetCheckSum keys the process-wide
 * MemoryCache by the comma-joined byte values, and on a miss computes the CRC and stores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Caching;

namespace CardReader
{
    public class CRC
    {
        private static readonly object InstanceLock = new Object();

        private const uint DwPolynomial = 0x04C11DB7; /* 公共的32 位反射比率 */

        /// <summary>
        /// 发送数据生成CRC
        /// </summary>
        /// <param name="input">命令</param>
        /// <returns>CRC</returns>
        public static uint CalSendBufCRC(Byte[] input)
        {
            uint dwReg = 0xFFFFFFFF;
            int n;
            int k = 0;

            // Empty input gives n = -1, so no word is processed and the seed 0xFFFFFFFF is
            // returned.
            int length = input.Length;
            int mod = length % 4;

            List<byte> bytes = input.ToList();

            if (mod == 0)
            {
                n = (length / 4) - 1;
            }
            else
            {
                // For example, a length of 6 gives mod 2, so two zero bytes are added and n = 1
                // covers both words.
                n = (length / 4);

                for (int i = 0; i < (4 - mod); i++)
                {
                    bytes.Add(0x00);
                }
            }

            byte[] newInput = bytes.ToArray();

            for (int j = 0; j <= n; j++)
            {
                uint tempBit = 0x80000000;
                uint c = BitConverter.ToUInt32(newInput, k);

                for (int i = 0; i < 32; i++)
                {
                    if ((dwReg & 0x80000000) == 0)
                    {
                        dwReg <<= 1;
                        dwReg ^= DwPolynomial;
                    }
                    else
                    {
                        dwReg <<= 1;
                    }

                    // Combined with the step above, the polynomial is XORed in only when the
                    // register's old top bit differs from the data bit, because two XORs cancel.
                    if ((c & tempBit) == 0)
                        dwReg ^= DwPolynomial;

                    tempBit >>= 1;
                }

                k = k + 4;
            }

            return dwReg;
        }

        /// <summary>
        /// 生成读卡器对应的校验码
        /// </summary>
        /// <param name="input">命令</param>
        /// <returns>校验码</returns>
        public static byte[] GetCheckSum(Byte[] input)
        {
            var key = string.Format("Check sum:{0}", string.Join(",", input));

            var value = MemoryCache.Default.Get(key);

            if (value != null)
            {
                return value as byte[];
            }

            lock (InstanceLock)
            {
                var crcBuff = CalSendBufCRC(input);
                // On a little-endian host, reversing puts the most significant CRC byte first.
                value = BitConverter.GetBytes(crcBuff).Reverse().ToArray();
                // The entry never expires.
                MemoryCache.Default.Add(key, value, DateTimeOffset.MaxValue);
            }

            return value as byte[];
        }
    }
}
