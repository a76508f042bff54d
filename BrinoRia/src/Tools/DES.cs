/*
 * Wraps .NET symmetric ciphers for the protocol: AES-ECB string helpers with hex text, single-DES
 * ECB block helpers without padding, and a three-key DES layer for packets. EncryptPacket flattens
 * a packet's body, zero-pads it to 8-byte blocks, runs encrypt, decrypt, encrypt with _SKey1,
 * _SKey2 and _SKey3, and puts the 11-byte header back in front. DecryptPacket undoes this in
 * reverse key order, reading the length field from the first block to learn how much to decrypt,
 * and rebuilds a packet through Packets.Init.
 */
using Alvirio.Tools;

namespace BrinoRia.tools
{
    public class DES
    {
        #region AES对称加密/解密
        /// <summary>
        /// Null or empty text gives null; otherwise text and key become bytes through
        /// Encoding.Default, so the key must come out at a length AES accepts (16, 24 or 32 bytes),
        /// and the ciphertext is returned as uppercase hex without separators.
        /// </summary>
        public static string AesEncrypt(string str, string key)
        {
            if (string.IsNullOrEmpty(str)) return null;
            byte[] toEncryptArray = System.Text.Encoding.Default.GetBytes(str);

            var rm = new System.Security.Cryptography.RijndaelManaged
            {
                Key = System.Text.Encoding.Default.GetBytes(key),
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7
            };

            var cTransform = rm.CreateEncryptor();
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            var rtnStr = System.BitConverter.ToString(resultArray).Replace("-", "");
            return rtnStr;
        }


        /// <summary>
        /// Takes hex text such as AesEncrypt returns; here the key and the plaintext are converted
        /// with UTF-8, while AesEncrypt converts both with Encoding.Default.
        /// </summary>
        public static string AesDecrypt(string str, string key)
        {
            if (string.IsNullOrEmpty(str)) return null;
            var toEncryptArray = System.Convert.FromHexString(str);

            var rm = new System.Security.Cryptography.RijndaelManaged
            {
                Key = System.Text.Encoding.UTF8.GetBytes(key),
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7
            };

            var cTransform = rm.CreateDecryptor();
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return System.Text.Encoding.UTF8.GetString(resultArray);
        }

        #endregion

        #region ECB模式所解密数据
        /// <summary>
        /// 用ECB模式解密数据
        /// </summary>
        /// <param name="sourseArray">待解密数据</param> 
        /// <param name="sKey">密钥</param> 
        /// <returns></returns> 
        public static byte[] DecryptECB(byte[] sourseArray, byte[] sKey)
        {
            var mStream = new System.IO.MemoryStream(sourseArray, 0, sourseArray.Length);
            var provider = new System.Security.Cryptography.DESCryptoServiceProvider
            {
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.None
            };
            // The key is also passed as the IV, which ECB does not use; with no padding, the
            // source length must be a whole number of 8-byte blocks.
            var cStream = new System.Security.Cryptography.CryptoStream(mStream, provider.CreateDecryptor(sKey, sKey), System.Security.Cryptography.CryptoStreamMode.Read);

            var OutputArray = new byte[sourseArray.Length];
            try
            {
                // The output buffer matches the input length because unpadded ECB output is as
                // long as its input; errors are printed and then rethrown to the caller.
                cStream.Read(OutputArray, 0, OutputArray.Length);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                throw;
            }
            cStream.Close();
            mStream.Close();
            return OutputArray;           
        }
        #endregion // 用ECB模式解密数据
          

        #region ECB模式所加密数据
        /// <summary> 
        /// 用ECB模式加密数据
        /// </summary> 
        /// <param name="sourceArray">待加密数据</param> 
        /// <param name="sKey">密钥</param> 
        public static byte[] EncryptECB(byte[] sourceArray, byte[] sKey)
        {
            var mStream = new System.IO.MemoryStream();
            var provider = new System.Security.Cryptography.DESCryptoServiceProvider
            {
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.None
            };

            // The key doubles as the IV, which ECB ignores.
            var cStream = new System.Security.Cryptography.CryptoStream(mStream, provider.CreateEncryptor(sKey, sKey), System.Security.Cryptography.CryptoStreamMode.Write);
            cStream.Write(sourceArray, 0, sourceArray.Length);
            // FlushFinalBlock finishes the last block; with PaddingMode.None, an input that is not
            // a multiple of 8 bytes makes the transform throw here.
            cStream.FlushFinalBlock();
            cStream.Close();
            // ToArray still works after the crypto stream has closed the memory stream.
            var arr = mStream.ToArray();
            mStream.Close();
            return arr;
        }
        #endregion // 用ECB模式加密数据      

        
        #region 三重DES加密packet
        /// <summary>
        /// Fixed 8-byte keys for the triple-DES layer; EncryptPacket applies them in order 1, 2, 3
        /// and DecryptPacket in order 3, 2, 1, so the two methods must share them.
        /// </summary>
        public static byte[] _SKey1 = { 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
        public static byte[] _SKey2 = { 0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27, 0x28 };
        public static byte[] _SKey3 = { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38 };

        public static byte[] EncryptPacket(BrinoRia.data.Packets packet)
        {
            // GetEncryptArrayFromPacket already pads the body to 8-byte blocks, as the unpadded
            // ECB helpers require.
            var data = GetEncryptArrayFromPacket(packet);
            //三重DES 
            data = EncryptECB(data, _SKey1);
            // Encrypt with key 1, decrypt with key 2, encrypt with key 3; DecryptPacket reverses
            // both the order and the direction of each step.
            data = DecryptECB(data, _SKey2);
            data = EncryptECB(data, _SKey3);
            
            
            //组合所有
            System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
            // The header stays unencrypted so PacketManager can locate packets by it before
            // decrypting.
            list.AddRange(packet.Header);
            list.AddRange(data);
            return list.ToArray();
        }


        #endregion
        #region 三重DES解密packet

        public static BrinoRia.data.Packets DecryptPacket(byte[] data)
        {
            try
            {
                // The first 11 bytes are the plain header; everything after them is the triple-DES
                // body.
                var header = ArrayHelper.SubByte(data, 0, 11);
                var mains = ArrayHelper.SubByte(data, 11, data.Length - 11);
                // ECB decrypts each block independently, so the first 8 bytes alone expose the
                // 2-byte length field at the start of the body.
                var packetLengthByte = ArrayHelper.SubByte(mains, 0, 8);
                packetLengthByte = DecryptECB(packetLengthByte, _SKey3);
                packetLengthByte = EncryptECB(packetLengthByte, _SKey2);
                packetLengthByte = DecryptECB(packetLengthByte, _SKey1);

                // Adding 2 counts the length field itself. Example: a field value of 21 gives 23,
                // which is rounded up with j = 1 to 24 bytes for decryption and then cut back to
                // 23, dropping the zero padding.
                var length = ArrayHelper.ArrayToInt(new byte[] { packetLengthByte[0], packetLengthByte[1] }) + 2;
                // A body shorter than the stated length gives null; this check runs before the
                // length is rounded up to whole blocks.
                if (length > mains.Length) return null;
                var i = length % 8;
                var j = i == 0 ? 0 : 8 - i;
                length += j;
                var input = ArrayHelper.SubByte(mains, 0, length);
                input = DecryptECB(input, _SKey3);
                input = EncryptECB(input, _SKey2);
                input = DecryptECB(input, _SKey1);

                input = ArrayHelper.SubByte(input, 0, length - j);
                var list = new System.Collections.Generic.List<byte>();
                list.AddRange(header);
                list.AddRange(input);

                BrinoRia.data.Packets pkt = new BrinoRia.data.Packets();
                // The header and the trimmed plaintext are joined again and handed to Packets.Init
                // to fill the new packet.
                pkt.Init(list.ToArray());
                return pkt;
            }
            catch (System.Exception e)
            {
                // Any exception in the steps above is printed and turned into null, which
                // GetPacketListFromArray skips.
                System.Console.WriteLine("解密错误:"+ e.Message);
                return null;
            }

        }
        #endregion

        /// <summary>
        /// 组合组包，不含报头
        /// data length+ mac +command word +password+data+crc32
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        private static byte[] GetEncryptArrayFromPacket(BrinoRia.data.Packets packet)
        {
            
            // DataLength must come first, because DecryptPacket reads the first two decrypted
            // bytes as the length.
            System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
            list.AddRange(packet.DataLength);
            list.AddRange(packet.MAC);
            list.AddRange(packet.CommandWord);
            list.AddRange(packet.CommPass);
            // AddRange throws on null, so a packet without data is skipped here instead of
            // failing.
            if (packet.Data!=null)
            {
                list.AddRange(packet.Data);
            }
            list.AddRange(packet.CRC32);
            // Zero padding up to the next multiple of 8. Example: 27 bytes leave res 3, so 5 zero
            // bytes are added for a total of 32.
            var res = list.Count % 8;
            if (res > 0)
            {
                byte[] add = new byte[8 - res];
                list.AddRange(add);
            }
            return list.ToArray();
        }


    }
}
