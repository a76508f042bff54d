namespace BrinoRia.command
{
    /// <summary>
    /// 指令字：每个值即 Organize 写入的命令字（低字节在前，如 {3,0} 为 3）
    /// </summary>
    public enum Command
    {
        /// <summary>
        /// 发现未激活设备
        /// </summary>
        GetInactiveDevs = 1,
        /// <summary>
        /// 激活设备
        /// </summary>
        ActiveDev = 2,
        /// <summary>
        /// 查询已激活设备
        /// </summary>
        GetActivedDevs = 3,
        /// <summary>
        /// 初始化设备
        /// </summary>
        InitDev = 4,
        /// <summary>
        /// 设置设备参数
        /// </summary>
        SetDevPara = 5,
        /// <summary>
        /// 上传字库
        /// </summary>
        UploadFont = 6,
        /// <summary>
        /// 设置数据指针
        /// </summary>
        SetPointer = 7,
        /// <summary>
        /// 读取数据指针
        /// </summary>
        GetPointer = 8,
        /// <summary>
        /// 查询数据指针
        /// </summary>
        QueryPointer = 9,
        /// <summary>
        /// 选择模式
        /// </summary>
        SelectMode = 10
    }
}
