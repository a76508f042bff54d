using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace BrinoRia.device
{
    /// <summary>
    /// Process-wide singleton that sends UDP broadcasts on port 9530 and keeps the last datagram
    /// received on the same socket as the reply.
    /// </summary>
    public class TcpDataHelper
    {
        private TcpDataHelper() {
            // Field initializers run before this body, so _Port is already 9530 when the broadcast
            // endpoint is built.
            _ServerIPEndPoint = new IPEndPoint(IPAddress.Broadcast, _Port);
            // BRINORIA_ADDRESS, when set, points the end point at that one host instead.
            string address = Environment.GetEnvironmentVariable("BRINORIA_ADDRESS");
            if (!string.IsNullOrEmpty(address)) _ServerIPEndPoint = new IPEndPoint(IPAddress.Parse(address), _Port);
            _ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Sending to IPAddress.Broadcast fails unless the Broadcast option is set first.
            _ServerSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            // The receive loop never exits; as a background thread it ends with the process.
            ReceiveThread = new Thread(() => ReceiveUDPWork(_ServerSocket));
            ReceiveThread.IsBackground = true;
            ReceiveThread.Start();
        }
        private byte[] recData;
        private static TcpDataHelper tcpDataHelper;
        /// <summary>
        /// 获得实例
        /// </summary>
        /// <returns></returns>
        public static TcpDataHelper Instend() {
            // The lock keeps two threads from each creating a socket and a receive thread.
            lock (lockObj) {
                if (tcpDataHelper == null) {
                    tcpDataHelper = new TcpDataHelper();
                }
                return tcpDataHelper;
            }
        }
        /// <summary>
        /// 服务器端通讯Socket 
        /// </summary>
        private Socket _ServerSocket = null;
        /// <summary>
        /// 服务器端通讯地址 
        /// </summary>
        private IPEndPoint _ServerIPEndPoint = null;
        private Int32 _Port = 9530;
        
        /// <summary>
        /// 机器ID
        /// </summary>
        public string SerialNo = string.Empty;
        
        private static readonly object lockObj = new object();
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// 客户端连接线程
        /// </summary>
        private Thread ReceiveThread = null;
        /// <summary>
        /// Returns the first non-empty datagram that arrives after sending, or null on timeout,
        /// null input or any exception. obj is not used. Calls are taken one at a time, as they share
        /// one reply field.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public byte[] SendMessage(byte[] sendData,object obj=null)
        {
            if (_ServerSocket != null && _ServerIPEndPoint != null && sendData != null)
            {
                try
                {
                    // Cleared before sending so that a reply left over from an earlier call is not
                    // returned as this one's.
                    recData = null;
                    _ServerSocket.SendTo(sendData, 0, sendData.Length, SocketFlags.None, _ServerIPEndPoint);
                    // 1000 polls of 20 ms give a wait of about 20 seconds.
                    int loop = 1000;
                    while (loop > 0) {
                        // Any datagram from any sender counts as the reply. Nothing here matches
                        // it to the request.
                        if (recData != null && recData.Length > 0)
                        {
                            break;
                        }
                        Thread.Sleep(20);
                        loop--;
                    }
                    if (recData != null && recData.Length > 0) return recData;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            return null;
        }
        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="sclient"></param>
        private void ReceiveUDPWork(Socket sclient)
        {
            EndPoint repRemoteEP = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                try
                {
                    // Available is polled so the loop never blocks inside ReceiveFrom.
                    if (sclient.Available > 0)
                    {
                        // The buffer is sized to the bytes pending now, so a whole datagram is
                        // read in one call; only the len bytes read are kept.
                        var receiveBytes = new byte[sclient.Available];
                        int len = sclient.ReceiveFrom(receiveBytes, ref repRemoteEP);
                        if (len > 0) { recData = receiveBytes.Take(len).ToArray(); }
                        else { Thread.Sleep(2); }
                    }
                    else
                    {
                        Thread.Sleep(2);
                    }
                }
                catch (Exception ex)
                {
                    Console.Write(ex);
                }
                Thread.Sleep(2);
            }
        }
    }
}
