using System;

namespace CardReader
{
    /// <summary>
    /// 读卡器接口
    /// </summary>
    public interface ICardReader
    {
        /// <summary>
        /// 判断字节顺序
        /// </summary>
        bool IsLittleEndian{ get;}

        /// <summary>
        /// 读射频卡序列号
        /// </summary>
        /// <returns></returns>
        UInt32 ReadSN();

        /// <summary>
        /// 蜂鸣器
        /// </summary>
        /// <param name="timers">持续时间 10ms</param>
        /// <returns></returns>
        bool Beep(Int32 timers);

        /// <summary>
        /// 写射频卡
        /// </summary>
        /// <param name="password">密码</param>
        /// <param name="sector">扇区内容</param>
        /// <param name="sectorIndex">扇区号</param>
        /// <returns></returns>
        bool WriteCard(String password, CardContent sector, Int32 sectorIndex);

        /// <summary>
        /// 清空射频卡
        /// </summary>
        /// <param name="password">密码</param>
        /// <param name="sectorIndex">扇区号</param>
        /// <returns></returns>
        bool ClearCard(String password, Int32 sectorIndex);

        /// <summary>
        /// 读射频卡，工本卡
        /// </summary>
        /// <param name="password">密码</param>
        /// <param name="sectorIndex">扇区号</param>
        /// <param name="blockCount">块数量</param>
        /// <param name="passwordCard">是否读取工本卡的密码扇区</param>
        /// <returns></returns>
        Sector ReadSector(String password, Int32 sectorIndex, Byte blockCount = 01, Boolean passwordCard = false);

        /// <summary>
        /// 读加密卡
        /// </summary>
        /// <returns></returns>
        string ReadEncryptorCard();

        /// <summary>
        /// 密码加密
        /// </summary>
        /// <param name="passwordType">平卡密码</param>
        /// <param name="oldPassword">平卡密钥</param>
        /// <param name="newPassword">加密密钥</param>
        /// <param name="startBlockIndex">起始块</param>
        /// <param name="blockCount">块数量</param>
        /// <returns></returns>
        bool EncryptSector(PaswwordType passwordType, string oldPassword, string newPassword, int startBlockIndex,int blockCount);

    }

    /// <summary>
    /// 密码类型
    /// </summary>
    public enum PaswwordType
    {
        /// <summary>
        /// KEY A
        /// </summary>
        Keya = 0x55,
        /// <summary>
        /// KEY B
        /// </summary>
        Keyb = 0xAA,

        /// <summary>
        /// 特殊专用密码KeyAn
        /// </summary>
        KeyANon = 0X05,
        /// <summary>
        /// 特殊专用密码KeyBn
        /// </summary>
        KeybNon = 0X0A
    }
}
