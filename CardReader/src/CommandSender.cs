/*
 * Sends a byte command over a serial port and collects the reply, keeping one shared instance per
 * COM port number in a static dictionary. Send opens the port, resets the receive buffer, writes
 * the request and blocks on an AutoResetEvent. Meanwhile DataReceivedInvoke, raised by SerialPort
 * on another thread, appends incoming bytes to the same buffer and index. Send returns the bytes
 * gathered when the buffer fills or the timeout expires, then closes the port.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using NLog;

namespace CardReader
{
    /// <summary>
    /// 串口执行命令
    /// </summary>
    public class CommandSender : IDisposable
    {
        #region 常量
        /// <summary>
        /// 实例
        /// </summary>
        static readonly ConcurrentDictionary<Int32, CommandSender> Instances = new ConcurrentDictionary<int, CommandSender>();
        #endregion

        #region 变量
        /// <summary>
        /// 日志
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 串口
        /// </summary>
        private readonly SerialPort _serialPort;
        /// <summary>
        /// 端口
        /// </summary>
        private readonly int _port;
        /// <summary>
        /// 读卡器返回的数据
        /// </summary>
        private byte[] _readBuffer = new byte[1024];
        /// <summary>
        /// 读到数据时的索引
        /// </summary>
        private int _index;
        /// <summary>
        /// 数据长度
        /// </summary>
        private int _dataLength;
        /// <summary>
        /// 是否正确接收到数据
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// _readCardCommandTimeout
        /// </summary>
        private readonly int _readCardCommandTimeout;
        /// <summary>
        /// disposed
        /// </summary>
        private bool _disposed;
        #endregion

        /// <summary>
        /// Only reachable through GetInstance; port 3 yields the name COM3, and data bits, parity
        /// and stop bits keep the SerialPort defaults.
        /// </summary>
        private CommandSender(int port)
        {
            this._port = port;
            _serialPort = new SerialPort
            {
                PortName = string.Format("COM{0}", port),
                BaudRate = 115200
            };
            _serialPort.DataReceived += DataReceivedInvoke;
            _serialPort.ErrorReceived += _serialPort_ErrorReceived;
            _readCardCommandTimeout = GetTimeOut();
        }

        /// <summary>
        /// 得到等待响应的超时时间
        /// </summary>
        /// <returns></returns>
        private static int GetTimeOut()
        {
            return 1000;
        }

        /// <summary>
        /// 得到实例
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static CommandSender GetInstance(int port)
        {
            // Fast path for a port already registered; otherwise a sender is built and GetOrAdd
            // returns the instance stored for that port, so callers share one object per port
            // number.
            if (Instances.ContainsKey(port))
                return Instances[port];
            var instance = new CommandSender(port);
            return Instances.GetOrAdd(port, instance);
        }
         

        #region 接口函数
        /// <summary>
        /// 打开
        /// </summary>
        /// <returns></returns>
        public void Open()
        {
            try
            {
                // Closing first resets a port left open, since SerialPort.Open throws when the
                // port is already open.
                if (_serialPort.IsOpen)
                    _serialPort.Close();
                _serialPort.Open();
            }
            catch (Exception e)
            {
                this._logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// 发送命令并读取响应。Calls are taken one at a time, as they share the port and buffer.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public byte[] Send(byte[] requestData)
        {
            try
            {
                // The port stays open only for one Send; the finally block closes it again.
                Open();
                // Reset before writing so the reply lands at offset zero; the handler compares
                // _index with _dataLength, which is 1024 here, so the event fires only once 1024
                // bytes have arrived.
                _index = 0;
                _readBuffer = new byte[1024];
                _dataLength = 1024;

                _serialPort.Write(requestData, 0, requestData.Length);

                // The return value is ignored, so a timeout counts as success: a reply shorter
                // than 1024 bytes makes the call wait the full 1000 ms, then return whatever came
                // in, possibly nothing.
                _autoResetEvent.WaitOne(_readCardCommandTimeout);
                // Copies only the filled part, e.g. a 12-byte reply leaves _index at 12 and yields
                // a 12-element array.
                var result = _readBuffer.Take(_index).ToArray();
                return result;
            }
            catch (Exception e)
            {
                this._logger.Error(e);
                throw;
            }
            finally
            {
                // Runs on success and failure alike; Close logs rather than throws, so the
                // original exception still propagates.
                Close();
            }
        }
        #endregion

        #region 内部委托 事件 函数
        private void _serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            _logger.Error(new Exception(string.Format("ErrorReceived：{0}", e.EventType)));
        }

        /// <summary>
        /// 数据更新时的事件响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataReceivedInvoke(object sender, SerialDataReceivedEventArgs e)
        {
            // The handler runs on a SerialPort worker thread and may fire after Dispose has begun,
            // so this check stops it touching the port or buffer.
            if (_disposed)
                return;

            try
            {
                int bytesLength = _serialPort.BytesToRead;
                if (bytesLength <= 0)
                    return;

                _serialPort.Read(_readBuffer, _index, bytesLength);
                _index += bytesLength;

                if (_index >= _dataLength)
                {
                    _autoResetEvent.Set();
                }
            }
            catch (Exception ex)
            {
                // Swallowed and logged because this runs on the port's event thread, where an
                // exception would never reach Send.
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Close
        /// </summary>
        /// <returns></returns>
        public void Close()
        {
            try
            {
                // Does nothing when the port is already closed; errors are logged and not
                // rethrown, unlike Open.
                if (_serialPort.IsOpen)
                    _serialPort.Close();
            }
            catch (Exception e)
            {
                this._logger.Error(e);
            }
        }

        #endregion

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
        ~CommandSender()
        {
            this.Dispose(false);
        }
        /// <summary>
        /// 释放方法
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag turns repeat calls into no-ops; managed members are released only
            // on the Dispose path, not from the finalizer.
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (_serialPort != null)
                    {
                        _serialPort.DataReceived -= DataReceivedInvoke;
                        _serialPort.ErrorReceived -= _serialPort_ErrorReceived;
                        _serialPort.Close();
                        _serialPort.Dispose();
                    }

                    if (_autoResetEvent != null)
                    {
                        _autoResetEvent.Close();
                        _autoResetEvent.Dispose();
                    }

                    // Removing the port entry makes a later GetInstance for this port build a new
                    // sender instead of returning this disposed one.
                    if (Instances != null&&Instances.ContainsKey(_port))
                    {
                        CommandSender value;
                        if (Instances.TryRemove(_port, out value))
                        {
                            if (value != null)
                            {
                                value.Dispose();
                            }
                        }
                    }
                     
                }
                _readBuffer = null;
                this._disposed = true;
            }
        }
        #endregion
    }
}
