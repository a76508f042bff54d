// Stand-in for a serial cable: a Linux pseudo-terminal linked as COM<n> in the working
// directory, which CommandSender opens as "COM{n}". The device stand-ins answer on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// 伪终端：主端由设备替身读写，从端链接为 COM{n}
    /// </summary>
    public class PseudoTerminal
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern int poll(int[] fds, uint count, int timeout);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;

        private readonly int _Master;
        /// <summary>
        /// 从端路径（如 /dev/pts/3）
        /// </summary>
        public readonly string SlavePath;

        /// <summary>
        /// 打开伪终端，置为原始模式，并在当前目录建立 COM{port} 链接
        /// </summary>
        public PseudoTerminal(int port)
        {
            _Master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_Master < 0 || grantpt(_Master) != 0 || unlockpt(_Master) != 0)
                throw new IOException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            SlavePath = Marshal.PtrToStringAnsi(ptsname(_Master));
            // The stand-in keeps the slave open, so the master is not hung up between commands.
            int slave = open(SlavePath, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            string link = string.Format("COM{0}", port);
            File.Delete(link);
            File.CreateSymbolicLink(link, SlavePath);
        }

        /// <summary>
        /// 在后台线程收取字节：answer 对收到的字节给出应答，请求未收全时返回 null；
        /// 收全后清空缓冲，间隔 200ms 无新字节也清空（残缺的请求不应答）
        /// </summary>
        public void Serve(Func<byte[], byte[]> answer)
        {
            var thread = new Thread(() =>
            {
                var buffer = new List<byte>();
                var chunk = new byte[4096];
                // struct pollfd { int fd; short events (POLLIN = 1); short revents; }
                var fds = new int[2];
                while (true)
                {
                    fds[0] = _Master;
                    fds[1] = 1;
                    if (poll(fds, 1, buffer.Count > 0 ? 200 : -1) <= 0)
                    {
                        buffer.Clear();
                        continue;
                    }
                    int n = (int)read(_Master, chunk, (IntPtr)chunk.Length);
                    if (n <= 0)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    for (int i = 0; i < n; i++) buffer.Add(chunk[i]);
                    byte[] reply = answer(buffer.ToArray());
                    if (reply == null) continue;
                    buffer.Clear();
                    if (reply.Length > 0) write(_Master, reply, (IntPtr)reply.Length);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
