/*
 * Splits a received packet into fixed-width parts: a 5-byte header, a 2-byte length, an encrypted
 * payload of whatever size remains, and a 4-byte CRC at the end. The constructor sizes the header,
 * length and CRC arrays, and Init uses those lengths as the field widths.
 */
using System;
using Alvirio.Tools;

namespace BrinoRia.data
{
    public class DataEncry
    {
        /// <summary>
        /// 数据包头 5字节（随机值）
        /// </summary>
        private byte[] _Header;
        public byte[] Header
        {
            get { return _Header; }
            set { _Header = value; }
        }
        /// <summary>
        /// 加密前原数据长度 2字节（HEX，高位在前）
        /// </summary>
        private byte[] _DataLength;
        public byte[] DataLength
        { 
            get{ return _DataLength;}
            set{ _DataLength=value;}
        }
        /// <summary>
        /// 加密后的数据值
        /// </summary>
        private byte[] _ConvertData;
        public byte[] ConvertData
        {
            get{ return _ConvertData;}
            set{ _ConvertData=value;}
        }
        /// <summary>
        /// 校验值 4字节
        /// </summary>
        private byte[] _CRC32;
        public byte[] CRC32
        {
            get { return _CRC32; }
            set { _CRC32 = value; }
        }
        /// <summary>
        /// Allocated for their lengths. Init reads Header.Length, DataLength.Length and
        /// CRC32.Length as widths, so replacing these arrays with other sizes before Init shifts
        /// every offset.
        /// </summary>
        public DataEncry()
        {
            this.Header = new byte[5];
            this.DataLength = new byte[2];
            this.CRC32 = new byte[4];
        }
        public void Init(byte[] arr)
        {
            Int32 i = 0;
            if (arr.Length > 9)
            {
                Header = ArrayHelper.SubByte(arr, i, Header.Length);
                i+=Header.Length;
                DataLength = ArrayHelper.SubByte(arr, i, DataLength.Length);
                i += DataLength.Length;
                // The payload size comes from the array length, not from DataLength. A 20-byte
                // array gives 20 - 4 - 7 = 9 payload bytes at offsets 7 to 15, and the CRC at 16
                // to 19. When no bytes remain, ConvertData keeps its earlier value, which is null
                // on a new instance.
                Int32 length = arr.Length-4 - i;
                if (length > 0)
                {
                    ConvertData = ArrayHelper.SubByte(arr, i, length);
                    i += ConvertData.Length;
                }
                CRC32 = ArrayHelper.SubByte(arr, i, CRC32.Length);
                i += CRC32.Length;
            }
        }
    }
}
