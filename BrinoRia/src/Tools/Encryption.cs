/*
 * Applies a fixed byte-substitution table to the MAC, command word and data of a packet, leaving
 * the header, length and CRC as they are. EncryConverse and PassWord_Hex map a value to the table
 * entry at that index, while Encry and Hex_PassWord search the table for a byte and return its
 * position. EncryPacket builds the position-mapped form of a packet and EncryConversePacket the
 * entry-mapped form; both parse their input through Packets.Init and rebuild the byte sequence
 * with ArrayHelper.AddBytes.
 */
using BrinoRia.data;
using Alvirio.Tools;

namespace BrinoRia.Tools
{
    internal class Encryption
    {
        /// <summary>
        /// 硬件USART加解密码表(按改变前数值做序列)
        /// </summary>
        public static byte[] USART_PASSWORD_TABLE = new byte[]
        {
            0x1D,0x1E,0x2B,0x2C,0x63,0x65,0x62,0x26,0x60,0x61,0x71,0x72,0x7A,0x7B,0x69,0x6C,
            0x7D,0x6B,0x25,0x6A,0x70,0x66,0x73,0x74,0x75,0x78,0x79,0x67,0x11,0x76,0x68,0x6D,
            0x6E,0x6F,0x54,0x56,0x53,0x2A,0x51,0x98,0x99,0x9A,0xB9,0xA4,0xAD,0xA3,0x64,0x52,
            0x5A,0x5B,0x5C,0x5D,0xAE,0xAF,0xA0,0x57,0xA5,0xA6,0x7C,0xA1,0xA7,0x21,0x22,0x23,
            0xAA,0x58,0xA9,0x77,0xA8,0x59,0x5E,0x5F,0x50,0xB5,0xB7,0xB4,0x55,0xB2,0xB3,0x92,
            0x93,0x9B,0x9C,0xBB,0xBC,0x9D,0x9E,0x9F,0xAC,0xBD,0x90,0x91,0x17,0x18,0x10,0x95,
            0x97,0x94,0xA2,0xB8,0x7E,0x7F,0xBF,0xB0,0xB1,0xAB,0x1F,0xDD,0xDE,0xCA,0xCB,0xC0,
            0xC1,0xC2,0x16,0x19,0x15,0x27,0x14,0x1A,0x1B,0x1C,0xC6,0xC8,0xC5,0xB6,0xC3,0xC4,
            0xD6,0xD7,0xDF,0xD0,0xCC,0xCD,0xCE,0xCF,0xD1,0xD2,0xD3,0xD4,0xD5,0xC9,0xDA,0xDC,0xD9,
            0xBE,0xD8,0x2D,0x2E,0x2F,0x28,0x20,0x12,0x13,0x4B,0x83,0x32,0xE8,0xEA,0xE7,0x96,
            0xE5,0xE6,0xF8,0xF9,0xF1,0xF2,0xEE,0xEF,0xE0,0xE1,0xF3,0xF4,0xF5,0xF6,0xFA,0xFC,
            0xEB,0xBA,0xF7,0xFD,0xFE,0xFF,0xF0,0xEC,0xED,0xE2,0xE3,0xE4,0x4A,0x45,0x47,0x44,
            0xC7,0x42,0x43,0x08,0x24,0x02,0x4C,0x01,0xDB,0x09,0x4D,0x4E,0x03,0x04,0x05,0x06,
            0x07,0x48,0x0A,0x0B,0x0C,0x0D,0x0E,0x49,0x4F,0x00,0xE9,0x0F,0x40,0x41,0x29,0x82,
            0x84,0x81,0xFB,0x8F,0x80,0x35,0x36,0x3E,0x3F,0x88,0x89,0x8A,0x31,0x33,0x30,0x46,
            0x8B,0x34,0x85,0x37,0x38,0x39,0x3A,0x3B,0x3C,0x3D,0x86,0x87,0x8C,0x8D,0x8E
        };

        #region 字符和数字转换

        /// <summary>
        /// "字符" 转换为 "数字"
        /// </summary>
        /// <param name="PassWord"> 密码 16进程数据 例如:0xe9 => 5 </param>
        /// <returns></returns>
        public static byte Hex_PassWord(byte hex)
        {
            int i = 0;
            // Linear search; if no entry matches, t stays 0, which looks the same as a match at
            // index 0.
            byte t = 0;
            for (i = 0; i <= 0xff; i++)
            {
                if (hex == USART_PASSWORD_TABLE[i])
                {
                    t = (byte)i;
                    break;
                }
            }
            return (t);
        }

        /// <summary>
        /// 加密转换:注意此处转换是标准协议内置的编码密码(非用户修改)，用于和数据转换一起作用
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] Encry(byte[] arr)
        {
            // Null input gives null; otherwise the result has the same length as the input, one
            // mapped byte per input byte.
            if (arr == null) return null;
            var length = arr.Length;
            var array = new byte[length];
            for (var i = 0; i < length; i++)
            {
                byte temp = 0;
                // Reverse lookup for each byte, scanning from index 0 so the first matching
                // position wins.
                for (byte j = 0; j <= 0xff; j++)
                {
                    if (arr[i] == USART_PASSWORD_TABLE[j])
                    {
                        temp = j;
                        break;
                    }
                }
                array[i] = temp;
            }
            return array;
        }

        /// <summary>
        /// 数据转换为密码:注意此处转换是标准协议内置的编码密码(非用户修改)，用于和加密转换一起作用
        /// </summary>
        /// <param name="data">0x00-0xff转换为0x1D-0xe9</param>
        /// <returns></returns>
        public static byte[] EncryConverse(byte[] arr)
        {
            if (arr == null) return null;
            var length = arr.Length;
            var array = new byte[length];
            for (var i = 0; i < length; i++)
            {
                // Forward lookup: the byte's value is used as the index. For example, 0x00 maps to
                // the table's first entry.
                array[i] = Encryption.USART_PASSWORD_TABLE[arr[i]];
            }
            return array;
        }

        /// <summary>
        /// "数字" 转换为 "字符"
        /// </summary>
        /// <param name="PassWord"> 密码 数字强制转换 </param>
        /// <returns></returns>
        public static byte PassWord_Hex(byte password)
        {
            // Single-byte form of the forward lookup in EncryConverse.
            return Encryption.USART_PASSWORD_TABLE[password];
        }

        /// <summary>
        /// 报文加密
        /// </summary>
        /// <param name="arr">原始包</param>
        /// <returns>密文包</returns>
        public static byte[] EncryPacket(byte[] arr)
        {
            //实例化报文，在Init方法中初始化数据
            Packets packet = new Packets();
            // The fields read below all come from this Init call.
            packet.Init(arr);
            //字节总和
            byte[] arrayList = null;
            byte[] newData = null;
            //报头：11B，通信数据长度：2B，加密数据部分：不定。
            newData = ArrayHelper.AddBytes(newData, packet.Header);
            newData = ArrayHelper.AddBytes(newData, packet.DataLength);

            //依次序列化MAC、命令字、数据
            arrayList = ArrayHelper.AddBytes(arrayList, packet.MAC);
            arrayList = ArrayHelper.AddBytes(arrayList, packet.CommandWord);
            // Unlike GetEncryptArrayFromPacket in DES, CommPass is not part of this sequence.
            arrayList = ArrayHelper.AddBytes(arrayList, packet.Data);
            //加密部分的编码表转换：将一个数的正确数值转换为硬件需要的编码表数值
            newData = ArrayHelper.AddBytes(newData, Encryption.Encry(arrayList));
            //CRC校验
            newData = ArrayHelper.AddBytes(newData, packet.CRC32);
            // The CRC32 bytes are appended as they were, not recomputed over the mapped bytes.
            return newData;
        }

        /// <summary>
        /// 为了被上位机识别，织入密码编码表
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static Packets EncryConversePacket(byte[] arr)
        {
            Packets packet = new Packets();
            packet.Init(arr);
            //字节总和
            byte[] arrayList = null;
            arrayList = ArrayHelper.AddBytes(arrayList, packet.MAC);
            arrayList = ArrayHelper.AddBytes(arrayList, packet.CommandWord);
            arrayList = ArrayHelper.AddBytes(arrayList, packet.Data);
            //每个字节根据编码表被替换
            var arrayConvert = Encryption.EncryConverse(arrayList);

            // Rebuilt in wire order: header, length, mapped MAC, command word and data, then the
            // original CRC32 bytes, which are not recomputed.
            byte[] list = null;
            list = ArrayHelper.AddBytes(list, packet.Header);
            list = ArrayHelper.AddBytes(list, packet.DataLength);
            list = ArrayHelper.AddBytes(list, arrayConvert);
            list = ArrayHelper.AddBytes(list, packet.CRC32);
            //从byte[]重新初始化
            packet.Init(list);
            // The same Packets instance is returned after Init parses it again from the rebuilt
            // bytes.
            return packet;
        }

        #endregion
    }
}
