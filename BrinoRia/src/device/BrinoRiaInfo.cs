/*
 * Sends commands to one device identified by its MAC and turns the replies into results callers
 * can read. Each public command method first clears the flags it will watch. It then calls
 * SendMessage, which builds and encrypts a packet in Organize and sends it over TCP or a serial
 * port depending on _ctype. The reply is split at 11-byte headers, decrypted and CRC-checked, and
 * each packet goes to Analyze, which sets result fields and "received" flags. The caller polls
 * those flags against a timeout. DDevPara, DFileData and DPointer are shared both ways: Organize
 * serializes them as the request body, and Analyze writes the outcome back onto them.
 */
namespace BrinoRia.device
{
	using CardReader;
	using BrinoRia.command;
	using BrinoRia.data;
	using BrinoRia.tools;
	using BrinoRia.Tools;
	using Alvirio.Tools;
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;

	/// <summary>
	/// One instance per device; SendMessage is synchronous and not guarded by locks, so commands on
	/// one instance are expected to run one at a time.
	/// </summary>
	public class BrinoRiaInfo : IDisposable
	{
		private bool _ActiveReceiveFlag;
		private bool _ActiveResult;
		private bool _InitReceiveFlag;
		private bool _InitResult;
		private bool pointFlag;
		private bool pointResult;
		private int rowIndex;
		private Socket _ServerSocket;
		private IPEndPoint _ServerIPEndPoint;
		private int _Port;
		public string SerialNo;
		private byte[] _MAC;
		/// <summary>
		/// Selects the transport in SendMessage: 0 uses the TCP helper, any other value uses the
		/// serial CommandSender for _comPort.
		/// </summary>
		private int _ctype;
		private int _comPort;
		private DevPara _DDevPara;
		private FileData dFileData;
		private DataPointer dPointer;
		private Thread ReceiveThread;
		private bool disposed;
		private bool ActiveReceiveFlag
		{
			get
			{
				return this._ActiveReceiveFlag;
			}
			set
			{
				this._ActiveReceiveFlag = value;
			}
		}
		private bool ActiveResult
		{
			get
			{
				return this._ActiveResult;
			}
			set
			{
				this._ActiveResult = value;
			}
		}
		public bool SetModeFlag { get; set; }
		private bool InitReceiveFlag
		{
			get
			{
				return this._InitReceiveFlag;
			}
			set
			{
				this._InitReceiveFlag = value;
			}
		}
		private bool InitResult
		{
			get
			{
				return this._InitResult;
			}
			set
			{
				this._InitResult = value;
			}
		}
		public bool PointFlag
		{
			get
			{
				return this.pointFlag;
			}
			set
			{
				this.pointFlag = value;
			}
		}
		public bool PointResult
		{
			get
			{
				return this.pointResult;
			}
			set
			{
				this.pointResult = value;
			}
		}
		public int RowIndex
		{
			get
			{
				return this.rowIndex;
			}
			set
			{
				this.rowIndex = value;
			}
		}
		private byte[] MAC
		{
			get
			{
				return this._MAC;
			}
			set
			{
				this._MAC = value;
			}
		}
		/// <summary>
		/// Text form of the parsed MAC bytes, produced by ArrayHelper.ArrayToMAC.
		/// </summary>
		public string SMAC
		{
			get
			{
				return ArrayHelper.ArrayToMAC(this.MAC);
			}
		}
		public DevPara DDevPara
		{
			get
			{
				return this._DDevPara;
			}
			set
			{
				this._DDevPara = value;
			}
		}
		public FileData DFileData
		{
			get
			{
				return this.dFileData;
			}
			set
			{
				this.dFileData = value;
			}
		}
		public DataPointer DPointer
		{
			get
			{
				return this.dPointer;
			}
			set
			{
				this.dPointer = value;
			}
		}
		public int ComPort
		{
			get
			{
				return this._comPort;
			}
			set
			{
				this._comPort = value;
			}
		}
		public BrinoRiaInfo(string _serial, string mac, int ctype, int comPort)
		{
			this._ServerSocket = null;
			this._ServerIPEndPoint = null;
			this._Port = 9530;
			this.SerialNo = string.Empty;
			this._ctype = 0;
			this._comPort = 0;
			this.ReceiveThread = null;
			this.disposed = false;
			this.MAC = ArrayHelper.MacToHexArray(mac);
			this.SerialNo = _serial;
			this._ctype = ctype;
			this._comPort = comPort;
		}
		/// <summary>
		/// Leaves _ctype at 0, so this device is always reached over TCP.
		/// </summary>
		public BrinoRiaInfo(string _serial, string mac)
		{
			this._ServerSocket = null;
			this._ServerIPEndPoint = null;
			this._Port = 9530;
			this.SerialNo = string.Empty;
			this._ctype = 0;
			this._comPort = 0;
			this.ReceiveThread = null;
			this.disposed = false;
			this.MAC = ArrayHelper.MacToHexArray(mac);
			this.SerialNo = _serial;
		}
		/// <summary>
		/// SerialNo stays empty here, and ActiveDev encodes SerialNo into its request, so
		/// activation from this constructor sends the encoding of an empty serial.
		/// </summary>
		public BrinoRiaInfo(DevPara para)
		{
			this._ServerSocket = null;
			this._ServerIPEndPoint = null;
			this._Port = 9530;
			this.SerialNo = string.Empty;
			this._ctype = 0;
			this._comPort = 0;
			this.ReceiveThread = null;
			this.disposed = false;
			this.MAC = ArrayHelper.MacToHexArray(para.Mac);
			this.DDevPara = para;
		}
		public BrinoRiaInfo(DevPara para, int ctype, int comPort)
		{
			this._ServerSocket = null;
			this._ServerIPEndPoint = null;
			this._Port = 9530;
			this.SerialNo = string.Empty;
			this._ctype = 0;
			this._comPort = 0;
			this.ReceiveThread = null;
			this.disposed = false;
			this.MAC = ArrayHelper.MacToHexArray(para.Mac);
			this.DDevPara = para;
			this._ctype = ctype;
			this._comPort = comPort;
		}
		/// <summary>
		/// Any exception from the transport or from parsing is printed and swallowed, so callers
		/// only see it as a timeout or a false result. Because the reply is analyzed before this
		/// returns, the caller's polling loop usually finds its flag already set.
		/// </summary>
		private void SendMessage(Command command, byte[] CommPass, object obj = null)
		{
			byte[] request = this.Organize(command, CommPass, obj);
			if (request != null)
			{
				try
				{
					byte[] reply;
					if (this._ctype == 0)
					{
						reply = TcpDataHelper.Instend().SendMessage(request, null);
					}
					else
					{
						CommandSender instance = CommandSender.GetInstance(this._comPort);
						reply = instance.Send(request);
					}
					this.DividedIntoPackets(reply);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
				}
			}
		}
		/// <summary>
		/// Splitting and analysis have separate try blocks, so packets split before an error are
		/// still analyzed. The whole analysis loop shares one try, so an exception in one packet
		/// skips the later packets of the same reply.
		/// </summary>
		private void DividedIntoPackets(byte[] data)
		{
			List<Packets> list = new List<Packets>();
			try
			{
				this.ArrayToPacketList(list, data);
			}
			catch (Exception ex)
			{
				Console.WriteLine("分包错误:" + ex.Message);
			}
			try
			{
				foreach (Packets packet in list)
				{
					this.Analyze(packet);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("处理数据包时出错:" + ex.Message);
			}
		}
		/// <summary>
		/// Recursively cuts the reply at each header. For example, with the first header at index 3
		/// and the next header found 20 bytes into the data after it, the packet is bytes 3..33
		/// (length 31). Scanning then resumes at index 34 (3+11+20). A packet that fails decryption
		/// or CRC is dropped, but scanning continues.
		/// </summary>
		private void ArrayToPacketList(List<Packets> packetList, byte[] data)
		{
			int first = this.FirstHeaderOf(data);
			if (first == -1)
			{
				Console.WriteLine("\r\n----------------------接收的数据包错误:找不到第一个包头位置！---------------------");
				return;
			}
			int length = data.Length;
			// Searching after the first header's 11 bytes keeps the same header from being found
			// again. `second` is therefore an offset relative to first+11.
			byte[] rest = ArrayHelper.SubByte(data, first + 11, length - first - 11);
			int second = this.FirstHeaderOf(rest);
			if (second == -1)
			{
				byte[] arr = ArrayHelper.SubByte(data, first, length - first);
				Packets pk = DES.DecryptPacket(arr);
				if (pk != null && pk.CheckCRC32())
				{
					packetList.Add(pk);
					return;
				}
				Console.WriteLine("\r\n----------------------校验不通过!-------------------------");
				return;
			}
			else
			{
				byte[] arr = ArrayHelper.SubByte(data, first, second + 11);
				Packets pk = DES.DecryptPacket(arr);
				if (pk != null && pk.CheckCRC32())
				{
					packetList.Add(pk);
				}
				else
				{
					Console.WriteLine("\r\n----------------------校验不通过!-------------------------");
				}
				data = ArrayHelper.SubByte(data, first + 11 + second, length - first - 11 - second);
				this.ArrayToPacketList(packetList, data);
				return;
			}
		}
		/// <summary>
		/// Plain left-to-right match of the 11-byte header. It returns the index of the first
		/// complete match, or -1 when the input is shorter than 11 bytes or holds no match.
		/// </summary>
		private int FirstHeaderOf(byte[] sourseArray)
		{
			byte[] headerBytes = new byte[]
			{
				72,
				80,
				84,
				207,
				251,
				183,
				209,
				201,
				207,
				208,
				208
			};
			if (sourseArray.Length < 11)
			{
				return -1;
			}
			for (int i = 0; i <= sourseArray.Length - 11; i++)
			{
				for (int j = 0; j < 11; j++)
				{
					if (sourseArray[i + j] != headerBytes[j])
					{
						break;
					}
					// Reaching the last byte without a mismatch means all 11 bytes matched.
					if (j == 10)
					{
						return i;
					}
				}
			}
			return -1;
		}
		/// <summary>
		/// DPointer is cleared first so that a null return means no pointer reply arrived within
		/// about one second (50 × 20 ms). Analyze replaces DPointer with a new object built from
		/// the reply data.
		/// </summary>
		public DataPointer GetPointer()
		{
			this.DPointer = null;
			this.SendMessage(Command.GetPointer, new byte[4], null);
			for (int i = 50; i > 0; i--)
			{
				if (this.DPointer != null)
				{
					break;
				}
				Thread.Sleep(20);
			}
			return this.DPointer;
		}
		/// <summary>
		/// DPointer must be set before sending because Organize serializes it as the request body.
		/// SetPointer and QueryPoint share PointFlag and PointResult, so they must not overlap.
		/// </summary>
		public bool SetPointer(uint pointer1, uint pointer2)
		{
			this.DPointer = new DataPointer(pointer1, pointer2);
			this.PointFlag = false;
			this.PointResult = false;
			this.SendMessage(Command.SetPointer, new byte[4], null);
			for (int i = 50; i > 0; i--)
			{
				if (this.PointFlag)
				{
					break;
				}
				Thread.Sleep(20);
			}
			return this.PointResult;
		}
		public bool QueryPoint()
		{
			this.PointFlag = false;
			this.PointResult = false;
			this.SendMessage(Command.QueryPointer, new byte[4], null);
			for (int i = 50; i > 0; i--)
			{
				if (this.PointFlag)
				{
					break;
				}
				Thread.Sleep(20);
			}
			return this.PointResult;
		}
		/// <summary>
		/// Waits up to about 2 seconds (100 × 20 ms). A reply status byte of 0 makes the result
		/// true.
		/// </summary>
		public bool Active()
		{
			this.ActiveResult = false;
			this.ActiveReceiveFlag = false;
			this.SendMessage(Command.ActiveDev, new byte[4], null);
			for (int i = 100; i > 0; i--)
			{
				if (this.ActiveReceiveFlag)
				{
					break;
				}
				Thread.Sleep(20);
			}
			return this.ActiveResult;
		}
		public bool Init()
		{
			this.InitResult = false;
			this.InitReceiveFlag = false;
			this.SendMessage(Command.InitDev, new byte[4], null);
			for (int i = 100; i > 0; i--)
			{
				if (this.InitReceiveFlag)
				{
					break;
				}
				Thread.Sleep(20);
			}
			return this.InitResult;
		}
		/// <summary>
		/// The passed object is serialized by Organize, and Analyze writes ReceiveFlag and Result
		/// onto it. The wait is up to 200 × 10 ms, about 2 seconds.
		/// </summary>
		public bool SetPara(DevPara para, byte[] CommPass)
		{
			this.DDevPara = para;
			this.SendMessage(Command.SetDevPara, CommPass, null);
			for (int i = 200; i > 0; i--)
			{
				if (this.DDevPara.ReceiveFlag)
				{
					break;
				}
				Thread.Sleep(10);
			}
			return this.DDevPara.Result;
		}
		/// <summary>
		/// Analyze sets SetModeFlag only to true on a single-byte 0 reply. A failure reply leaves
		/// it false, so the loop runs to its full timeout of about 2 seconds before returning
		/// false.
		/// </summary>
		public bool SetMode(byte para)
		{
			this.SetModeFlag = false;
			// The mode byte travels as an object, and Organize unboxes it with (byte), so only a
			// boxed byte works there.
			this.SendMessage(Command.SelectMode, new byte[4], para);
			for (int i = 100; i > 0; i--)
			{
				if (this.SetModeFlag)
				{
					break;
				}
				Thread.Sleep(20);
			}
			return this.SetModeFlag;
		}
		/// <summary>
		/// Success means ArrayHelper.Compare of the reply data and the file's Index returned true.
		/// The elapsed time is printed whether or not a reply came.
		/// </summary>
		public bool UpdateFile(FileData data)
		{
			this.DFileData = data;
			DateTime start = DateTime.Now;
			this.SendMessage(Command.UploadFont, new byte[4], null);
			for (int i = 100; i > 0; i--)
			{
				if (this.DFileData.ReceiveFlag)
				{
					break;
				}
				Thread.Sleep(20);
			}
			DateTime end = DateTime.Now;
			Console.WriteLine("\r\n上传文件数据用时:" + end.Subtract(start).TotalMilliseconds);
			return this.DFileData.Result;
		}
		/// <summary>
		/// Each case sets a two-byte command word whose first byte is the command code, plus that
		/// command's body. A command without a case leaves CommandWord unset. The returned bytes
		/// are the DES-encrypted packet, not the plain ToArray result.
		/// </summary>
		private byte[] Organize(Command comm, byte[] CommPass, object obj = null)
		{
			Packets packets = new Packets();
			switch (comm)
			{
			case Command.GetInactiveDevs:
				packets.CommandWord = new byte[]
				{
					1,
					0
				};
				break;
			case Command.ActiveDev:
				packets.CommandWord = new byte[]
				{
					2,
					0
				};
				// The device serial is converted to bytes and passed through Encryption.Encry
				// before it becomes the body.
				packets.Data = Encryption.Encry(ArrayHelper.SerialNoToHexArray(this.SerialNo));
				break;
			case Command.GetActivedDevs:
				packets.CommandWord = new byte[]
				{
					3,
					0
				};
				break;
			case Command.InitDev:
				packets.CommandWord = new byte[]
				{
					4,
					0
				};
				packets.Data = null;
				break;
			case Command.SetDevPara:
				packets.CommandWord = new byte[]
				{
					5,
					0
				};
				packets.Data = this.DDevPara.ToArray();
				break;
			case Command.UploadFont:
				packets.CommandWord = new byte[]
				{
					6,
					0
				};
				packets.Data = this.DFileData.ToArray();
				break;
			case Command.GetPointer:
				packets.CommandWord = new byte[]
				{
					8,
					0
				};
				packets.Data = null;
				break;
			case Command.SetPointer:
				packets.CommandWord = new byte[]
				{
					7,
					0
				};
				packets.Data = this.DPointer.ToArray();
				break;
			case Command.QueryPointer:
				packets.CommandWord = new byte[]
				{
					9,
					0
				};
				packets.Data = null;
				break;
			case Command.SelectMode:
				packets.CommandWord = new byte[]
				{
					10,
					0
				};
				packets.Data = new byte[]
				{
					(byte)obj
				};
				break;
			}
			packets.Header = new byte[]
			{
				72,
				80,
				84,
				207,
				251,
				183,
				209,
				207,
				194,
				208,
				208
			};
			packets.CommPass = CommPass;
			packets.MAC = this.MAC;
			byte[] result = packets.ToArray();
			result = DES.EncryptPacket(packets);
			return result;
		}
		/// <summary>
		/// Packets carrying another device's MAC are logged and ignored, so a shared TCP reply
		/// cannot change this instance's state.
		/// </summary>
		private void Analyze(Packets packet)
		{
			if (!ArrayHelper.ISEquals(packet.MAC, this.MAC))
			{
				Console.WriteLine("【" + ArrayHelper.ArrayToMAC(this.MAC) + "】收到" + ArrayHelper.ArrayToMAC(packet.MAC)
					+ "数据，不做处理！!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
				return;
			}
			Command command = (Command)ArrayHelper.bytesToInt(packet.CommandWord);
			// Only GetInactiveDevs and ActiveDev are handled by the outer switch; every other
			// command drops into the inner switch in default.
			switch (command)
			{
			case Command.GetInactiveDevs:
				break;
			case Command.ActiveDev:
				// Data[0] is read without a length check, so an empty body throws here. That
				// exception is caught in DividedIntoPackets.
				if (packet.Data[0] == 0)
				{
					this.ActiveResult = true;
				}
				else
				{
					this.ActiveResult = false;
				}
				this.ActiveReceiveFlag = true;
				break;
			default:
				switch (command)
				{
				case Command.InitDev:
					if (packet.Data[0] == 0)
					{
						this.InitResult = true;
					}
					else
					{
						this.InitResult = false;
					}
					this.InitReceiveFlag = true;
					return;
				case Command.SetDevPara:
					if (packet.Data[0] == 0)
					{
						this.DDevPara.Result = true;
					}
					else
					{
						this.DDevPara.Result = false;
					}
					this.DDevPara.ReceiveFlag = true;
					return;
				// For an upload, the reply echoes data that is compared with the chunk index,
				// rather than carrying a status byte.
				case Command.UploadFont:
					if (ArrayHelper.Compare(packet.Data, this.DFileData.Index))
					{
						this.DFileData.Result = true;
					}
					else
					{
						this.DFileData.Result = false;
					}
					this.DFileData.ReceiveFlag = true;
					return;
				// No flag is set for GetPointer; GetPointer detects the reply by DPointer becoming
				// non-null.
				case Command.GetPointer:
					this.DPointer = new DataPointer();
					this.DPointer.Init(packet.Data);
					return;
				case Command.SetPointer:
					// Only a body of exactly one byte equal to 0 counts as success; anything else
					// still sets PointFlag so the waiting loop ends.
					if (packet.Data.Length == 1 && packet.Data[0] == 0)
					{
						this.PointResult = true;
					}
					else
					{
						this.PointResult = false;
					}
					this.PointFlag = true;
					return;
				case Command.QueryPointer:
					if (packet.Data.Length == 1 && packet.Data[0] == 0)
					{
						this.PointResult = true;
					}
					else
					{
						this.PointResult = false;
					}
					this.PointFlag = true;
					return;
				case Command.SelectMode:
					if (packet.Data.Length == 1 && packet.Data[0] == 0)
					{
						this.SetModeFlag = true;
					}
					else
					{
						this.SetModeFlag = false;
					}
					break;
				}
				break;
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The disposed guard makes repeated calls no-ops. The socket is disconnected only if still
		/// connected, then closed and released, and the receive thread, if one was started, is
		/// aborted.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (this._ServerSocket != null)
				{
					if (this._ServerSocket.Connected)
					{
						this._ServerSocket.Disconnect(false);
					}
					this._ServerSocket.Close();
					this._ServerSocket.Dispose();
					this._ServerSocket = null;
				}
				if (this.ReceiveThread != null)
				{
					this.ReceiveThread.Abort();
				}
				this.disposed = true;
			}
		}
		~BrinoRiaInfo()
		{
			this.Dispose(false);
		}
	}
}
