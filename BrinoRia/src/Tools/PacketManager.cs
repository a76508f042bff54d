/*
 * Splits received byte arrays into packets and decrypts them. Each array is scanned on its own for
 * the 11-byte header; the bytes from one header up to the next one, or to the end, form one raw
 * packet, and bytes before the first header are dropped. Every raw packet then goes through
 * DES.DecryptPacket, and only packets that decrypt and pass CheckCRC32 are returned.
 */
using System;
using System.Collections.Generic;
using BrinoRia.data;
using Alvirio.Tools;

namespace BrinoRia.tools
{
    /// <summary>
    /// 包管理，处理数据接收后从数组得到所有包的类
    /// </summary>
    public class PacketManager
    {
        /// <summary>
        /// 把接收到的字节数组解密，转换为一个正确的包数组
        /// </summary>
        /// <param name="arrayList">接收到一或多个字节数组</param>
        /// <returns></returns>
        public static List<Packets> GetPacketListFromArray(List<byte[]> arrayList)
        {
            List<Packets> list=new List<Packets>();
            List<byte[]> listArrayTemp=new List<byte[]>();
            //从字节数组里拆分出packet:byte[]
            foreach (var array in arrayList)
            {
                List<byte> temp=new List<byte>();
                temp.AddRange(array);
                var source = temp.ToArray();
                if (source == null) continue;
               
                // Scanning stops once 29 bytes or fewer remain, so such a tail is dropped; a
                // packet split across two received arrays is never joined.
                while (source.Length > 29)
                {
                    var length = source.Length;
                    //拆分出一组完整packet
                    var index = FirstHeaderOf(source);
                    if (index == -1) { break;}
                    try
                    {

                        //该数组中是否还包含另一包报头
                        var temp_pack = ArrayHelper.SubByte(source, index + 11, length - index - 11);
                        // The search starts just past the first header so that header is not found
                        // again.
                        var index2 = FirstHeaderOf(temp_pack);
                        if (index2 == -1)
                        {
                            //仅包含单独的一包
                            var temp_last = ArrayHelper.SubByte(source, index, length - index);
                            listArrayTemp.Add(temp_last);
                            break;
                        }
                        //不止一个包
                        var next = index + 11 + index2;
                        var temp_middle = ArrayHelper.SubByte(source, index, next - index);
                        listArrayTemp.Add(temp_middle);
                        source = ArrayHelper.SubByte(source, next, length - next);
                    }
                    catch
                    {
                        // An exception ends scanning of this array only; raw packets already
                        // collected are kept.
                        break;
                    }
                }
            }

            //将每一个原始包转换为指定类型的包
            foreach (var arr in listArrayTemp)
            {
               Packets p= DES.DecryptPacket(arr);
                if (p == null) continue;
                // Packets that fail the CRC check are reported on the console and left out of the
                // result.
                if (p.CheckCRC32())
                {

                    list.Add(p);
                }
                else
                {
                    System.Console.WriteLine("\r\n CRC32校验不通过!");
                }
            }
            return list;
        }
        /// <summary>
        /// 查找第一个报头的位置
        /// </summary>
        /// <param name="sourseArray"></param>
        /// <returns>查到则返回第一个位置，没找到则返回-1</returns>
        public static int FirstHeaderOf(byte[] sourseArray)
        {
            //通信协议报头
            byte[] headerBytes = new byte[11] { (byte)'H', (byte)'P', (byte)'T' , 0xCF, 0xFB, 0xB7, 0xD1, 0xC9, 0xCF, 0xD0, 0xD0 };//数据头
            if (sourseArray.Length < 11) return -1;
            // Each start offset is tried in turn, and the inner loop returns as soon as the last
            // of the 11 bytes also matches.
            for (int i = 0; i <= sourseArray.Length - 11; i++)
            {
                for (int j = 0; j < 11; j++)
                {
                    if (sourseArray[i + j] != headerBytes[j])
                        break;
                    if (j == 10)
                        return i;
                }
            }
            return -1;
        }
    }
}
