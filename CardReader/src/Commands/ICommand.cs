namespace CardReader.Commands
{
    /// <summary>
    /// 命令基础接口
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// 请求数据长度
        /// </summary>
        int RequestDataLength { get; }

        /// <summary>
        /// 响应数据长度
        /// </summary>
        int ResponseDataLength { get; }

        /// <summary>
        /// 请求数据
        /// </summary>
        byte[] RequestData { get; }

        /// <summary>
        /// 响应数据
        /// </summary>
        byte[] ResponseData { get; set; }
    }
}
