/*
 * Holds a device's settings as typed properties and converts them to and from the device's byte
 * layout. Each setting has a public property plus a private B-prefixed property that encodes the
 * current value through ArrayHelper at a fixed width. ToArray appends these in a fixed order. Init
 * walks a received array with a running offset and decodes the same fields in the same order. The
 * two layouts differ at the start: Init expects a 6-byte MAC before the machine ID, while ToArray
 * begins at the machine ID. ReceiveFlag and Result are plain flags outside both layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvirio.Tools;

namespace BrinoRia.data
{
    /// <summary>
    /// 设备参数
    /// </summary>
    public class DevPara
    {
        /// <summary>
        /// Backing fields for the settings. Some B-properties read these fields directly and others
        /// go through the properties. The getters return the fields unchanged, so both give the
        /// same value.
        /// </summary>
        private String mac;
        private Int32 machineId;
        private String devName;
        private String sysPass;
        private String prepaidPass;
        private Int32 devMenuPass;
        private Int32 sectorNo;
        private Boolean offLineModel;
        private Int32 offLineLimit;
        private String iPAddress;
        private String subnetMask;
        private String gateWay;
        private String dNS;
        private Int32 deviceType;
        private Int32 consumpModel;
        private String devWelcomeWords;
        private String pageHeader;
        private String pageFooter;
        private Int32 serverType;
        private String serverIPAddress;
        private String serverDomain;
        private Int32 port;
        private Int64 commPass;
        private Int32 pagesOfTicket;
        private Boolean innerPrinterSwitch;
        private Boolean callOutConstAmount;
        private Int32 setPrice;
        private Boolean setPriceCanModifyFromInterface;
        private Boolean enableEnterShowLastRecord;
        private Boolean fontBold;
        private Int32 payType;
        private String wifiAccount;
        private String wifiPassword;
        private Int32 commModel;
        private Int32 wifiModel;
        private Int32 wifiEncrypType;

        /// <summary>
        /// Defaults for a new instance. Port 9530 matches the port TcpDataHelper sends to.
        /// SetPriceCanModifyFromInterface and EnableEnterShowLastRecord are not set here, so they
        /// stay false, the default for bool.
        /// </summary>
        public DevPara() 
		{ 
		    Mac ="00-00-00-00-00-00";
		   	MachineId =1;
		   	DevName ="  ";
		   	// The passwords are kept as hex strings. BSysPass and BPrePaidPass convert them to 6
		   	// and 24 bytes only at encode time.
		   	SysPass ="F";
		   	PrepaidPass ="F";
		   	DevMenuPass =0;
		   	SectorNo =1;
		   	OffLineModel =false;
		   	OffLineLimit =0;
		   	IPAddress ="192.168.1.246";
		   	SubnetMask ="255.255.255.0";
		   	GateWay ="192.168.1.196";
		   	DNS ="192.168.1.196";
		   	DeviceType =0;
		   	ConsumpModel =0;
		   	DevWelcomeWords ="  ";
		   	PageHeader ="  ";
		   	PageFooter ="  ";
		   	ServerType =1;
		   	ServerIPAddress ="192.168.1.1";
		   	ServerDomain =" ";
		   	Port =9530;
		   	CommPass =0;
		   	PagesOfTicket =1;
		   	InnerPrinterSwitch =false;
		   	CallOutConstAmount =false;
		   	SetPrice =0;
            FontBold = false;
		   	PayType =0;
		   	WifiAccount ="";
		   	WifiPassword ="";
		   	CommModel = 0;
		   	WifiModel =0;
		   	WifiEncrypType=0;
            ReceiveFlag = false;
            Result = false;
		}

        public string Mac
        {
            get { return mac; }
            set { mac = value; }
        }
        /// <summary>
        /// Encodes the MAC string, in the dash-separated form of the default, through
        /// MacToHexArray. ToArray does not append it; Init reads the MAC from the first 6 bytes
        /// instead.
        /// </summary>
        private byte[] BMac
        {
            get { return ArrayHelper.MacToHexArray(Mac); }
        }
        /// <summary> 
        /// 机器ID
        ///  
        /// </summary>
        public Int32 MachineId
        {
            get { return machineId; }
            set { machineId = value; }
        }
        /// <summary>
        /// The machine ID is encoded at a width of 2 bytes, so values above 65535 cannot fit. Init
        /// reads it back from offset 6, right after the MAC.
        /// </summary>
        private byte[] BMachineId
        {
            get { return ArrayHelper.IntToBytes(MachineId, 2); }
        }
        /// <summary>
        /// 机器名称
        /// </summary>
        public String DevName
        {
            get { return devName; }
            set { devName = value; }
        }
        /// <summary>
        /// The device name is encoded as GB2312 text at a width of 21 bytes. Init reads the same 21
        /// bytes back at offset 8.
        /// </summary>
        private byte[] BDevName
        {
            get { return ArrayHelper.GB2312ToArray(DevName, 21); }
        }
        /// <summary>
        /// 系统设置密码 6字节HEX 程序写入读取时需要以16进制字符串形式保存，通讯时转换
        /// </summary>
        public String SysPass
        {
            get { return sysPass; }
            set { sysPass = value; }
        }
        /// <summary>
        /// Reads the backing field directly. Init turns the 6 received bytes back into a hex string
        /// with ArrayToHex, at offset 29.
        /// </summary>
        private byte[] BSysPass
        {
            get { return ArrayHelper.HexToArray(sysPass, 6); }
        }
        /// <summary>
        /// 管理员密码 24字节HEX
        /// </summary>
        public String PrepaidPass
        {
            get { return prepaidPass; }
            set { prepaidPass = value; }
        }
        /// <summary>
        /// Init reads these 24 bytes back from offset 35.
        /// </summary>
        private byte[] BPrePaidPass
        {
            get { return ArrayHelper.HexToArray(PrepaidPass, 24); }
        }
        /// <summary>
        /// 菜单密码
        /// </summary>
        public Int32 DevMenuPass
        {
            get { return devMenuPass; }
            set { devMenuPass = value; }
        }
        /// <summary>
        /// 4 bytes, which Init reads at offset 59.
        /// </summary>
        private byte[] BDevMenuPass
        {
            get { return ArrayHelper.IntToBytes(DevMenuPass, 4); }
        }
        /// <summary>
        /// 扇区号 
        /// </summary>
        public Int32 SectorNo
        {
            get { return sectorNo; }
            set { sectorNo = value; }
        }
        /// <summary>
        /// A single byte, so only values 0 to 255 fit. Init reads it at offset 63.
        /// </summary>
        private byte[] BSectorNo
        {
            get { return ArrayHelper.IntToBytes(SectorNo, 1); }
        }
        /// <summary>
        /// 启用脱机模式
        /// </summary>
        public Boolean OffLineModel
        {
            get { return offLineModel; }
            set { offLineModel = value; }
        }
        /// <summary>
        /// A Boolean encodes as one byte: 0x01 for true, or for false a new one-byte array, which
        /// C# fills with 0x00. Every Boolean setting below uses the same pattern.
        /// </summary>
        private byte[] BOffLineModel
        {
            get { return OffLineModel == true ? new byte[] { 0x01 } : new byte[1]; }
        }
        /// <summary>
        /// 脱机消费上限
        /// </summary>
        public Int32 OffLineLimit
        {
            get { return offLineLimit; }
            set { offLineLimit = value; }
        }
        /// <summary>
        /// Reads offLineLimit directly. Its 4 bytes are read back by Init at offset 65.
        /// </summary>
        private byte[] BOffLineLimit
        {
            get { return ArrayHelper.IntToBytes(offLineLimit, 4); }
        }
        /// <summary>
        /// 设备IP
        /// </summary>
        public String IPAddress
        {
            get { return iPAddress; }
            set { iPAddress = value; }
        }
        /// <summary>
        /// IPToArray encodes the dotted address. Init reads 4 bytes for each of the four network
        /// addresses, at offsets 69, 73, 77 and 81.
        /// </summary>
        private byte[] BIPAddress
        {
            get
            {
                return ArrayHelper.IPToArray(IPAddress);
            }
        }
        /// <summary>
        /// 子网掩码
        /// </summary>
        public String SubnetMask
        {
            get { return subnetMask; }
            set { subnetMask = value; }
        }
        private byte[] BSubnetMask
        {
            get { return ArrayHelper.IPToArray(SubnetMask); }
        }
        /// <summary>
        /// 网关
        /// </summary>
        public String GateWay
        {
            get { return gateWay; }
            set { gateWay = value; }
        }
        private byte[] BGateWay
        {
            get { return ArrayHelper.IPToArray(GateWay); }
        }
        /// <summary>
        /// DNS
        /// </summary>
        public String DNS
        {
            get { return dNS; }
            set { dNS = value; }
        }
        private byte[] BDNS
        {
            get { return ArrayHelper.IPToArray(DNS); }
        }
        /// <summary>
        /// 设备类型 0 智能机 1 售卖机（1字节）
        /// </summary>
        public Int32 DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }
        /// <summary>
        /// One byte. Init reads the device type at offset 85 and the consumption mode at 86.
        /// </summary>
        private byte[] BDeviceType
        {
            get { return ArrayHelper.IntToBytes(DeviceType, 1); }
        }
        /// <summary>
        /// 消费模式 0 正常模式 1 手动输入模式（1字节）
        /// </summary>
        public Int32 ConsumpModel
        {
            get { return consumpModel; }
            set { consumpModel = value; }
        }
        private byte[] BConsumpModel
        {
            get { return ArrayHelper.IntToBytes(ConsumpModel, 1); }
        }
        /// <summary>
        /// 标准欢迎语 32字节
        /// </summary>
        public String DevWelcomeWords
        {
            get { return devWelcomeWords; }
            set { devWelcomeWords = value; }
        }
        /// <summary>
        /// The welcome words, page header and page footer each use a width of 33 bytes. Init reads
        /// three 33-byte blocks at offsets 87, 120 and 153.
        /// </summary>
        private byte[] BDevWelcomeWords
        {
            get { return ArrayHelper.GB2312ToArray(devWelcomeWords, 33); }
        }
        /// <summary>
        /// 打印票据首行 32字节
        /// </summary>
        public String PageHeader
        {
            get { return pageHeader; }
            set { pageHeader = value; }
        }
        private byte[] BPageHeader
        {
            get { return ArrayHelper.GB2312ToArray(pageHeader, 33); }
        }
        /// <summary>
        /// 打印票据末行 32字节
        /// </summary>
        public String PageFooter
        {
            get { return pageFooter; }
            set { pageFooter = value; }
        }
        private byte[] BPageFooter
        {
            get { return ArrayHelper.GB2312ToArray(PageFooter, 33); }
        }
        /// <summary>
        /// 服务器类型    0 局域网 1  互联网（1字节）
        /// </summary>
        public Int32 ServerType
        {
            get { return serverType; }
            set { serverType = value; }
        }
        /// <summary>
        /// One byte at offset 186, followed by the 4-byte server IP at 187.
        /// </summary>
        private byte[] BServerType
        {
            get { return ArrayHelper.IntToBytes(ServerType, 1); }
        }
        /// <summary>
        /// 服务器IP
        /// </summary>
        public String ServerIPAddress
        {
            get { return serverIPAddress; }
            set { serverIPAddress = value; }
        }
        private byte[] BServerIPAddress
        {
            get { return ArrayHelper.IPToArray(ServerIPAddress); }
        }
        /// <summary>
        /// 服务器域名 66字节
        /// </summary>
        public String ServerDomain
        {
            get { return serverDomain; }
            set { serverDomain = value; }
        }
        /// <summary>
        /// At 67 bytes, the domain is the widest text field. Init reads it at offset 191.
        /// </summary>
        private byte[] BServerDomain
        {
            get { return ArrayHelper.GB2312ToArray(ServerDomain, 67); }
        }
        /// <summary>
        /// 端口号
        /// </summary>
        public Int32 Port
        {
            get { return port; }
            set { port = value; }
        }
        /// <summary>
        /// 2 bytes, so 0 to 65535. Init reads it at offset 258.
        /// </summary>
        private byte[] BPort
        {
            get { return ArrayHelper.IntToBytes(Port, 2); }
        }
        /// <summary>
        /// 通讯密码 
        /// </summary>
        public Int64 CommPass
        {
            get { return commPass; }
            set { commPass = value; }
        }
        /// <summary>
        /// Unlike the other settings, no width is passed here, so the width comes from
        /// ArrayHelper's overload for an Int64. Init reads 4 bytes at offset 260 into CommPass.
        /// </summary>
        private byte[] BCommPass
        {
            get { return ArrayHelper.IntToBytes(CommPass); }
        }
        /// <summary>
        /// 每单张数
        /// </summary>
        public Int32 PagesOfTicket
        {
            get { return pagesOfTicket; }
            set { pagesOfTicket = value; }
        }
        /// <summary>
        /// One byte at offset 264, so at most 255.
        /// </summary>
        private byte[] BPagesOfTicket
        {
            get { return ArrayHelper.IntToBytes(PagesOfTicket, 1); }
        }
        /// <summary>
        /// 内置打印开关
        /// </summary>
        public Boolean InnerPrinterSwitch
        {
            get { return innerPrinterSwitch; }
            set { innerPrinterSwitch = value; }
        }
        private byte[] BInnerPrinterSwitch
        {
            get { return InnerPrinterSwitch == true ? new byte[] { 0x01 } : new byte[1]; }
        }
        /// <summary>
        /// 只支持固定金额
        /// </summary>
        public Boolean CallOutConstAmount
        {
            get { return callOutConstAmount; }
            set { callOutConstAmount = value; }
        }
        private byte[] BCallOutConstAmount
        {
            get { return CallOutConstAmount == true ? new byte[] { 0x01 } : new byte[1]; }
        }
        /// <summary>
        /// 设定价格
        /// </summary>
        public Int32 SetPrice
        {
            get { return setPrice; }
            set { setPrice = value; }
        }
        /// <summary>
        /// 4 bytes at offset 267, between the 1-byte flags at 266 and 271.
        /// </summary>
        private byte[] BSetPrice
        {
            get { return ArrayHelper.IntToBytes(SetPrice, 4); }
        }
        /// <summary>
        /// 前台能否修改价格
        /// </summary>
        public Boolean SetPriceCanModifyFromInterface
        {
            get { return setPriceCanModifyFromInterface; }
            set { setPriceCanModifyFromInterface = value; }
        }
        private byte[] BSetPriceCanModifyFromInterface
        {
            get { return SetPriceCanModifyFromInterface == true ? new byte[] { 0x01 } : new byte[1]; }
        }
        /// <summary>
        /// 查询是否显示账户信息
        /// </summary>
        public Boolean EnableEnterShowLastRecord
        {
            get { return enableEnterShowLastRecord; }
            set { enableEnterShowLastRecord = value; }
        }
        private byte[] BEnableEnterShowLastRecord
        {
            get {return EnableEnterShowLastRecord==true?new byte[]{0x01}:new byte[1];}
        }
        /// <summary>
        /// 加粗字体开关
        /// </summary>
        public Boolean FontBold
        {
            get { return fontBold; }
            set { fontBold = value; }
        }
        private byte[] BFontBold
        {
            get { return FontBold == true ? new byte[] { 0x01 } : new byte[1]; }
        }
        /// <summary>
        /// 支付方式 0 全部 1 CPU卡 2 二维码支付
        /// </summary>
        public Int32 PayType
        {
            get { return payType; }
            set { payType = value; }
        }
        /// <summary>
        /// One byte at offset 274.
        /// </summary>
        private byte[] BPayType
        {
            get { return ArrayHelper.IntToBytes(PayType, 1); }
        }
        /// <summary>
        /// wifi账户名称 32字节
        /// </summary>
        public String WifiAccount
        {
            get { return wifiAccount; }
            set { wifiAccount = value; }
        }
        /// <summary>
        /// The WiFi account uses 33 bytes and the password 64. Init reads them at offsets 275 and
        /// 308.
        /// </summary>
        private byte[] BWifiAccount
        {
            get { return ArrayHelper.GB2312ToArray(wifiAccount, 33); }
        }
        /// <summary>
        /// wifi密码 64字节
        /// </summary>
        public String WifiPassword
        {
            get { return wifiPassword; }
            set { wifiPassword = value; }
        }
        private byte[] BWifiPassword
        {
            get { return ArrayHelper.GB2312ToArray(wifiPassword, 64); }
        }
        /// <summary>
        /// 通讯模式 0 局域网 1 WIFI
        /// </summary>
        public Int32 CommModel
        {
            get { return commModel; }
            set { commModel = value; }
        }
        /// <summary>
        /// The last three settings are one byte each, at offsets 372, 373 and 374.
        /// </summary>
        private byte[] BCommModel
        {
            get { return ArrayHelper.IntToBytes(CommModel, 1); }
        }
        /// <summary>
        /// WIFI模式 0 静态IP 1 DHCP
        /// </summary>
        public Int32 WifiModel
        {
            get { return wifiModel; }
            set { wifiModel = value; }
        }
        private byte[] BWifiModel
        {
            get { return ArrayHelper.IntToBytes(WifiModel, 1); }
        }
        /// <summary>
        /// wifi加密类型 0 无加密 1 WEP加密 2 WPA加密
        /// </summary>
        public Int32 WifiEncrypType
        {
            get { return wifiEncrypType; }
            set { wifiEncrypType = value; }
        }
        private byte[] BWifiEncrypType
        {
            get { return ArrayHelper.IntToBytes(WifiEncrypType, 1); }
        }
        
        //将数据对象转换为字节数组
        public byte[] ToArray()
        {
            // Appends the encoded fields in the order Init reads them, starting at the machine ID
            // because the MAC is not written. Each B-property is evaluated here, so the array
            // reflects the values at call time. Changing a property later does not alter an array
            // already returned.
            List<byte> list = new List<byte>();
            list.AddRange(BMachineId);
            list.AddRange(BDevName);
            list.AddRange(BSysPass);
            list.AddRange(BPrePaidPass);
            list.AddRange(BDevMenuPass);
            list.AddRange(BSectorNo);
            list.AddRange(BOffLineModel);
            list.AddRange(BOffLineLimit);
            list.AddRange(BIPAddress);
            list.AddRange(BSubnetMask);
            list.AddRange(BGateWay);
            list.AddRange(BDNS);
            list.AddRange(BDeviceType);
            list.AddRange(BConsumpModel);
            list.AddRange(BDevWelcomeWords);
            list.AddRange(BPageHeader);
            list.AddRange(BPageFooter);
            list.AddRange(BServerType);
            list.AddRange(BServerIPAddress);
            list.AddRange(BServerDomain);
            list.AddRange(BPort);
            list.AddRange(BCommPass);
            list.AddRange(BPagesOfTicket);
            list.AddRange(BInnerPrinterSwitch);
            list.AddRange(BCallOutConstAmount);
            list.AddRange(BSetPrice);
            list.AddRange(BSetPriceCanModifyFromInterface);
            list.AddRange(BEnableEnterShowLastRecord);
            list.AddRange(BFontBold);
            list.AddRange(BPayType);
            list.AddRange(BWifiAccount);
            list.AddRange(BWifiPassword);
            list.AddRange(BCommModel);
            list.AddRange(BWifiModel);
            list.AddRange(BWifiEncrypType);
            return list.ToArray();
        }

        /// <summary>
        /// Status flags that belong to neither byte layout. Both start false in the constructor,
        /// and nothing in this class sets them afterwards.
        /// </summary>
        private bool receiveFlag;
        private bool result;
        /// <summary>
        /// 是否已收到数据
        /// </summary>
        public bool ReceiveFlag
        {
            get { return receiveFlag; }
            set { receiveFlag = value; }
        }
        /// <summary>
        /// 执行结果
        /// </summary>
        public bool Result
        {
            get { return result; }
            set { result = value; }
        }

        /// <summary>
        /// Decodes a received parameter block. i is the running offset, and each step adds the
        /// width just read, so every field's position depends on all the widths before it. A full
        /// block is 375 bytes: the MAC at 0, the machine ID at 6, the device name at 8, and so on
        /// up to the encryption type at 374. Changing any width here needs the same change in the
        /// matching B-property, or the two layouts drift apart.
        /// </summary>
        public void Init(byte[] data)
        {
            int i = 0;
            // ArrayToMAC turns the first 6 bytes into the MAC string, the reverse of
            // MacToHexArray.
            Mac = ArrayHelper.ArrayToMAC(ArrayHelper.SubByte(data,i, 6));
            i += 6;
            MachineId = ArrayHelper.ArrayToInt(ArrayHelper.SubByte(data, i, 2));
            i += 2;
            DevName = ArrayHelper.ArrayToGB2312(ArrayHelper.SubByte(data, i, 21));
            i += 21;
            SysPass = ArrayHelper.ArrayToHex(ArrayHelper.SubByte(data, i, 6));
            i += 6;
            PrepaidPass = ArrayHelper.ArrayToHex(ArrayHelper.SubByte(data, i, 24));
            i += 24;
            DevMenuPass = ArrayHelper.ArrayToInt(ArrayHelper.SubByte(data, i, 4));
            i += 4;
            SectorNo = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1));
            i++;
            // A flag is true only when bytesToInt returns 1 for its byte. Any other result sets it
            // false.
            OffLineModel = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1)) == 1 ? true : false;
            i++;
            OffLineLimit = ArrayHelper.ArrayToInt(ArrayHelper.SubByte(data, i, 4));
            i += 4;
            IPAddress = ArrayHelper.ArrayToIPAdress(ArrayHelper.SubByte(data, i, 4));
            i += 4;
            SubnetMask = ArrayHelper.ArrayToIPAdress(ArrayHelper.SubByte(data, i, 4));
            i += 4;
            GateWay = ArrayHelper.ArrayToIPAdress(ArrayHelper.SubByte(data, i, 4));
            i += 4;
            DNS = ArrayHelper.ArrayToIPAdress(ArrayHelper.SubByte(data, i, 4));
            i += 4;
            DeviceType = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1));
            i++;
            ConsumpModel = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1));
            i++;
            DevWelcomeWords = ArrayHelper.ArrayToGB2312(ArrayHelper.SubByte(data, i, 33));
            i+=33;
            PageHeader = ArrayHelper.ArrayToGB2312(ArrayHelper.SubByte(data, i, 33));
            i+=33;
            PageFooter = ArrayHelper.ArrayToGB2312(ArrayHelper.SubByte(data, i, 33));
            i+=33;
            ServerType = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1));
            i++;
            ServerIPAddress = ArrayHelper.ArrayToIPAdress(ArrayHelper.SubByte(data, i, 4));
            i += 4;
            ServerDomain = ArrayHelper.ArrayToGB2312(ArrayHelper.SubByte(data, i, 67));
            i += 67;
            Port = ArrayHelper.ArrayToInt(ArrayHelper.SubByte(data, i, 2));
            i += 2;
            CommPass = ArrayHelper.ArrayToInt(ArrayHelper.SubByte(data, i, 4));
            i += 4;
            PagesOfTicket = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1));
            i += 1;
            InnerPrinterSwitch = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1)) == 1 ? true : false;
            i++;
            CallOutConstAmount = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1)) == 1 ? true : false;
            i++;
            SetPrice = ArrayHelper.ArrayToInt(ArrayHelper.SubByte(data, i, 4));
            i += 4;
            SetPriceCanModifyFromInterface = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1)) == 1 ? true : false;
            i++;
            EnableEnterShowLastRecord = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1)) == 1 ? true : false;
            i++;
            FontBold = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1)) == 1 ? true : false;
            i++;
            PayType = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1));
            i++;
            WifiAccount = ArrayHelper.ArrayToGB2312(ArrayHelper.SubByte(data, i, 33));
            i += 33;
            WifiPassword = ArrayHelper.ArrayToGB2312(ArrayHelper.SubByte(data, i, 64));
            i += 64;
            CommModel = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1));
            i++;
            WifiModel = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1));
            i++;
            WifiEncrypType = ArrayHelper.bytesToInt(ArrayHelper.SubByte(data, i, 1));
            // After this step i is 375, and any bytes beyond that are ignored.
            i ++;

        }
    }
}
