/*
 * Converts between byte arrays and numbers, dash-separated hex strings, hex text, IPv4 addresses
 * and fixed-length GB2312 text. The static constructor registers the code-page provider before the
 * GB2312 property is first read; without it, .NET Core cannot resolve GB2312. Multi-byte integers
 * are high byte first, except in bytesToInt, which reverses its input first. Text and hex are cut
 * or zero-padded to a fixed length, and ArrayToGB2312 stops at the first zero byte to undo that
 * padding.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Alvirio.Tools
{
    /// <summary>
    /// 字节数组与各类数值、文本之间的转换
    /// </summary>
    public static class ArrayHelper
    {
        /// <summary>
        /// 注册 GB2312 等代码页编码
        /// </summary>
        static ArrayHelper()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private static Encoding GB2312
        {
            // This looks the encoding up on each use. It only works because the static constructor
            // registered the code pages first.
            get { return Encoding.GetEncoding("GB2312"); }
        }

        /// <summary>
        /// 从 start 起截取 length 个字节
        /// </summary>
        public static byte[] SubByte(byte[] arr, int start, int length)
        {
            byte[] result = new byte[length];
            // Array.Copy throws if start plus length runs past the end of arr.
            Array.Copy(arr, start, result, 0, length);
            return result;
        }

        /// <summary>
        /// 连接两个数组，空数组视为无内容
        /// </summary>
        public static byte[] AddBytes(byte[] first, byte[] second)
        {
            // A null on either side counts as empty, so AddBytes(null, null) gives an empty array.
            return (first ?? new byte[0]).Concat(second ?? new byte[0]).ToArray();
        }

        /// <summary>
        /// 字节数组转为 "00-00-00-00-00-00" 形式
        /// </summary>
        public static string ArrayToMAC(byte[] arr)
        {
            // This gives uppercase hex pairs joined by dashes, for example {0x02, 0x1A} gives
            // "02-1A".
            return BitConverter.ToString(arr);
        }

        /// <summary>
        /// "00-00-00-00-00-00" 形式转为字节数组
        /// </summary>
        public static byte[] MacToHexArray(string mac)
        {
            // Convert.ToByte throws FormatException on any part that is not hex.
            return mac.Split('-').Select(s => Convert.ToByte(s, 16)).ToArray();
        }

        /// <summary>
        /// 序列号（ArrayToMAC 的形式）转为字节数组
        /// </summary>
        public static byte[] SerialNoToHexArray(string serialNo)
        {
            return MacToHexArray(serialNo);
        }

        /// <summary>
        /// 整数转为 length 个字节，高位在前
        /// </summary>
        public static byte[] IntToBytes(long value, int length = 4)
        {
            byte[] result = new byte[length];
            // This fills from the last byte backwards, 8 bits at a time, so bits beyond length are
            // dropped. For example, IntToBytes(0x12345, 2) gives {0x23, 0x45}.
            for (int i = length - 1; i >= 0; i--)
            {
                result[i] = (byte)value;
                value >>= 8;
            }
            return result;
        }

        /// <summary>
        /// 字节数组转为整数，高位在前
        /// </summary>
        public static int ArrayToInt(byte[] arr)
        {
            int value = 0;
            foreach (byte b in arr)
            {
                // For example, {0x01, 0x02} gives 0x0102, which is 258. With more than 4 bytes,
                // the leading ones are shifted out of the int.
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>
        /// 字节数组转为整数，低位在前
        /// </summary>
        public static int bytesToInt(byte[] arr)
        {
            // For example, {0x03, 0x00} is reversed to {0x00, 0x03} and gives 3.
            return ArrayToInt(arr.Reverse().ToArray());
        }

        /// <summary>
        /// 文本按 GB2312 编码为 length 个字节，不足补 0
        /// </summary>
        public static byte[] GB2312ToArray(string text, int length)
        {
            byte[] result = new byte[length];
            byte[] bytes = GB2312.GetBytes(text ?? string.Empty);
            // Longer text is cut at length bytes, and shorter text keeps the zero padding. For
            // example, ("ab", 4) gives {0x61, 0x62, 0, 0}.
            Array.Copy(bytes, result, Math.Min(bytes.Length, length));
            return result;
        }

        /// <summary>
        /// GB2312 字节（补 0 的定长）转为文本
        /// </summary>
        public static string ArrayToGB2312(byte[] arr)
        {
            // Decoding ends at the first zero byte, so padding is dropped. With no zero byte, the
            // whole array is decoded.
            int end = Array.IndexOf(arr, (byte)0);
            return GB2312.GetString(arr, 0, end < 0 ? arr.Length : end);
        }

        /// <summary>
        /// 16进制字符串转为 length 个字节，不足补 0
        /// </summary>
        public static byte[] HexToArray(string hex, int length)
        {
            byte[] result = new byte[length];
            // Odd-length hex gets a leading "0", so ("ABC", 4) gives {0x0A, 0xBC, 0, 0}.
            // Characters that are not hex make FromHexString throw.
            byte[] bytes = Convert.FromHexString(hex.Length % 2 == 0 ? hex : "0" + hex);
            Array.Copy(bytes, result, Math.Min(bytes.Length, length));
            return result;
        }

        /// <summary>
        /// 字节数组转为16进制字符串
        /// </summary>
        public static string ArrayToHex(byte[] arr)
        {
            // The result is uppercase with no separators.
            return Convert.ToHexString(arr);
        }

        /// <summary>
        /// IPv4 地址转为 4 个字节
        /// </summary>
        public static byte[] IPToArray(string ip)
        {
            // IPAddress.Parse throws FormatException on bad text. An IPv6 address gives 16 bytes,
            // not 4.
            return IPAddress.Parse(ip).GetAddressBytes();
        }

        /// <summary>
        /// 4 个字节转为 IPv4 地址
        /// </summary>
        public static string ArrayToIPAdress(byte[] arr)
        {
            // Four bytes give an IPv4 address and sixteen give IPv6. Any other length throws
            // ArgumentException.
            return new IPAddress(arr).ToString();
        }

        /// <summary>
        /// 两个数组逐字节相等
        /// </summary>
        public static bool ISEquals(byte[] first, byte[] second)
        {
            // A null on either side gives false, even when both sides are null.
            return first != null && second != null && first.SequenceEqual(second);
        }

        /// <summary>
        /// 两个数组逐字节相等
        /// </summary>
        public static bool Compare(byte[] first, byte[] second)
        {
            return ISEquals(first, second);
        }
    }
}
