/*
 * Packs one chunk of a file for sending: a 1-byte type, a 2-byte index and a 2-byte length, then
 * the data bytes, joined in that order by ToArray. ReceiveFlag and Result are status flags outside
 * the packed bytes and start false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvirio.Tools;
namespace BrinoRia.data
{
    public class FileData
    {
        private byte[] _FileType;
        public byte[] FileType
        {
            get { return _FileType; }
            set { _FileType = value; }
        }
        private byte[] _Index;
        public byte[] Index
        {
            get { return _Index; }
            set { _Index = value; }
        }
        private byte[] _Length;
        public byte[] Length
        {
            get { return _Length; }
            set { _Length = value; }
        }
        private byte[] _Data;
        public byte[] Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
        public FileData(int fileType, int index, byte[] data)
        {
            this.FileType = ArrayHelper.IntToBytes(fileType, 1);
            this.Index = ArrayHelper.IntToBytes(index, 2);
            // The length field comes from data.Length at construction, and a 2-byte field holds at
            // most 65535. The array itself is stored by reference, so later edits to its contents
            // reach ToArray while the length field stays as it was.
            this.Length = ArrayHelper.IntToBytes(data.Length, 2);
            this.Data = data;
            this.ReceiveFlag = false;
            this.Result = false;
        }
        private bool receiveFlag;
        private bool result;
        public bool ReceiveFlag
        {
            get { return receiveFlag; }
            set { receiveFlag = value; }
        }
        public bool Result
        {
            get { return result; }
            set { result = value; }
        }
        public byte[] ToArray()
        {
            List<byte> dataArr = new List<byte>();
            dataArr.AddRange(this.FileType);
            dataArr.AddRange(this.Index);
            dataArr.AddRange(this.Length);
            dataArr.AddRange(this.Data);
            return dataArr.ToArray();
        }
    }
}
