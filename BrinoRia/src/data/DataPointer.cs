/*
 * Holds two 32-bit pointer values and converts them to and from an 8-byte array: the first
 * pointer, then the second, each in 4 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvirio.Tools;

namespace BrinoRia.data 
{ 
     public class DataPointer 
     { 
         public DataPointer() 
         { 
         } 
         public DataPointer(UInt32 pointer1, UInt32 pointer2) 
         { 
             PrePointer = pointer1; 
             SePointer = pointer2; 
         } 
         /// <summary> 
         /// 前一次数据指针 
         /// </summary> 
         private UInt32 prePointer; 
         public UInt32 PrePointer { 
             get {  
                 return prePointer; 
             } 
             set { 
                 prePointer = value; 
             } 
         } 
         /// <summary> 
         /// 后位数据指针 
         /// </summary> 
         private UInt32 sePointer; 
         public UInt32 SePointer { 
             get { 
                 return sePointer; 
             } 
             set { 
                 sePointer = value; 
             } 
         } 
         //将数据对象转换为字节数组 
         public byte[] ToArray() { 
               // BitConverter writes each value in the machine's byte order, which is
               // little-endian on common hardware. On such hardware 1 becomes 01 00 00 00.
               List<byte> list = new List<byte>(); 
               list.AddRange(BitConverter.GetBytes(PrePointer)); 
               list.AddRange(BitConverter.GetBytes(SePointer)); 
               return list.ToArray(); 
         } 
         //将字节数组转换为数据对象 
         public void Init(byte[] array)  
         { 
             // An array that is not exactly 8 bytes long is ignored, and both pointers keep their
             // values. An array from ToArray on the same byte order restores both.
             if (array.Length == 8) 
             { 
                 PrePointer = BitConverter.ToUInt32(ArrayHelper.SubByte(array, 0, 4), 0); 
                 SePointer = BitConverter.ToUInt32(ArrayHelper.SubByte(array,4, 4), 0); 
             } 
        } 
  
     }
      
} 
