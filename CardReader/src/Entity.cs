/*
 * Models card memory as sectors of four blocks, each block a byte list expected to hold 16 bytes
 * whose last byte is a checksum over the first 15. Sector exposes its blocks by field and through
 * the Content array, joins their bytes in Data and validates them with CheckSum, which calls each
 * non-empty block's CheckSum. Disposing a Sector disposes its four blocks, and disposing a block
 * clears its bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CardReader
{
    /// <summary>
    /// 扇区 16byte*4 64byte
    /// </summary>
    public class Sector:IDisposable
    {
        /// <summary>
        /// 索引
        /// </summary>
        public readonly int Index;
        /// <summary>
        /// 块集合
        /// </summary>
        public readonly Block[] Content;
        /// <summary>
        /// 块一
        /// </summary>
        public readonly Block Block1;
        /// <summary>
        /// 块二
        /// </summary>
        public readonly Block Block2;
        /// <summary>
        /// 块三
        /// </summary>
        public readonly Block Block3;
        /// <summary>
        /// 块四
        /// </summary>
        public readonly Block Block4;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="index"></param>
        public Sector(int index)
        {
            // Blocks are numbered 1 to 4 within the sector and each carries the sector index;
            // Content keeps them in that order.
            Index = index;
            Block1 = new Block(Index, 1);
            Block2 = new Block(Index, 2);
            Block3 = new Block(Index, 3);
            Block4 = new Block(Index, 4);
            Content = new[] { Block1, Block2, Block3, Block4 };
        }
        /// <summary>
        /// 数据
        /// </summary>
        public byte[] Data
        {
            get
            {
                // Empty blocks contribute nothing, so four full blocks give 64 bytes, while a
                // sector with only Block1 filled gives 16.
                var result = new List<byte>();
                result.AddRange(Block1.Content);
                result.AddRange(Block2.Content);
                result.AddRange(Block3.Content);
                result.AddRange(Block4.Content);
                return result.ToArray();
            }
        }
        /// <summary>
        /// 非空块数量
        /// </summary>
        /// <returns></returns>
        public byte BlockValidLength
        {
            get
            {
                // Counts the blocks holding any bytes, 0 to 4, so the byte cast cannot overflow.
                return (byte)Content.Count(c => c.Content.Count > 0);
            }
        }

        /// <summary>
        /// CheckSum
        /// </summary>
        /// <returns></returns>
        public bool CheckSum()
        {
            // Block1 is checked even when empty, so it must hold at least 16 bytes or the list
            // indexer throws; later blocks are checked only when non-empty, and && skips their
            // CheckSum once the result is false.
            var result = Block1.CheckSum();
            if (Block2.Content.Count > 0)
            {
                result = result && Block2.CheckSum();
            }

            if (Block3.Content.Count > 0)
            {
                result = result && Block3.CheckSum();
            }

            if (Block4.Content.Count > 0)
            {
                result = result && Block4.CheckSum();
            }
            return result;
        }
        #region 方法

        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// 析构函数，在进程结束时释放对象内存
        /// </summary>
        ~Sector()
        {
            // The finalizer path only marks the sector disposed; the blocks run their own
            // finalizers.
            this.Dispose(false);
        }
        private bool _disposed;
        /// <summary>
        /// 释放方法
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Each block's bytes are cleared, so afterwards Data is empty and CheckSum
                    // throws on Block1.
                    if (Block1 != null)
                        Block1.Dispose();
                    if (Block2 != null)
                        Block2.Dispose();
                    if (Block3 != null)
                        Block3.Dispose();
                    if (Block4 != null)
                        Block4.Dispose();
                }
                this._disposed = true;
            }
        }
        #endregion 
    }

    /// <summary>
    /// 块 16byte
    /// </summary>
    public class Block:IDisposable
    {
        /// <summary>
        /// 扇区号
        /// </summary>
        public readonly int SectorIndex;

        /// <summary>
        /// 块在扇区的索引
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// 块内的数据
        /// </summary>
        public readonly List<byte> Content = new List<byte>(16);

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sectorIndex"></param>
        /// <param name="index"></param>
        public Block(int sectorIndex, int index)
        {
            SectorIndex = sectorIndex;
            Index = index;
        }

        /// <summary>
        /// 校验
        /// </summary>
        /// <returns></returns>
        public bool CheckSum()
        {
            // Byte 15 holds the stored checksum, so Content needs at least 16 items.
            var sum = Content[15];
            var checkSum = GetCheckSum();
            var result = sum.Equals(checkSum);
            return result;

        } 
        /// <summary>
        /// 得到校验和
        /// </summary>
        /// <returns></returns>
        public byte GetCheckSum()
        {
            // The checksum covers bytes 0 to 14 and is element 3 of the array CRC.GetCheckSum
            // returns; bytes past index 15 are ignored here and in CheckSum.
            var temp = Content.Take(15).ToArray();
            var sum = CRC.GetCheckSum(temp);
            return sum[3];
        }

        #region 方法

        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// 析构函数，在进程结束时释放对象内存
        /// </summary>
        ~Block()
        {
            this.Dispose(false);
        }
        private bool _disposed;
        /// <summary>
        /// 释放方法
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (Content != null)
                    {
                        // Only the bytes are removed; the list itself stays, so Content is never
                        // null and its Count drops to zero.
                        Content.Clear();
                    }
                }
                this._disposed = true;
            }
        }
        #endregion 
    }
}
