using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Core.Sendy.Models.Requests;
namespace Core.Configuration;
public class TerminalConfig
{
	public class PaySystem
	{
		private PayType payType;

		private bool isActive;

		private ushort discountCode;

		private string discountName;

		public PayType PayType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return payType;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				payType = value;
			}
		}

		public bool IsActive
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isActive;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				isActive = value;
			}
		}

		public ushort DiscountCode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return discountCode;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				discountCode = value;
			}
		}

		public string DiscountName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return discountName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				discountName = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PaySystem()
		{
		}
	}

	private string terminalSerialNumber;

	private string number;

	private string code;

	private int timeout;

	private int checkInvoiceStatusInterval;

	private int invoiceLifeTime;

	private ushort onlineDiscountCode;

	private string onlineDiscountName;

	private int pdsInterfaceCode;

	private string pdsInterfaceName;

	private int sendyCurrencyCode;

	private string sendyCurrencyName;

	private bool useProxy;

	private string proxyIp;

	private int proxyPort;

	private int prepayReasonCode;

	private string prepayReasonName;

	private string xmlInterfaceIp;

	private int xmlInterfacePort;

	private int reportPort;

	private int cashierCode;

	private string cashierName;

	private string xmlInterfaceUser;

	private string xmlInterfacePassword;

	private long chequeNumber;

	private int seqNumber;

	private List<PaySystem> paySystems;

	private string sendyUrl;

	private string licenseUrl;

	[DefaultValue("123456")]
	public string TerminalSerialNumber
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return terminalSerialNumber;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			terminalSerialNumber = value;
		}
	}

	public string Number
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return number;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			number = value;
		}
	}

	public string Code
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return code;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			code = value;
		}
	}

	public int Timeout
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return timeout;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			timeout = value;
		}
	}

	public int CheckInvoiceStatusInterval
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return checkInvoiceStatusInterval;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			checkInvoiceStatusInterval = value;
		}
	}

	public int InvoiceLifeTime
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return invoiceLifeTime;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			invoiceLifeTime = value;
		}
	}

	public ushort OnlineDiscountCode
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return onlineDiscountCode;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			onlineDiscountCode = value;
		}
	}

	public string OnlineDiscountName
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return onlineDiscountName;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			onlineDiscountName = value;
		}
	}

	public int PDSInterfaceCode
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return pdsInterfaceCode;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			pdsInterfaceCode = value;
		}
	}

	public string PDSInterfaceName
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return pdsInterfaceName;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			pdsInterfaceName = value;
		}
	}

	public int SendyCurrencyCode
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return sendyCurrencyCode;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			sendyCurrencyCode = value;
		}
	}

	public string SendyCurrencyName
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return sendyCurrencyName;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			sendyCurrencyName = value;
		}
	}

	[DefaultValue(false)]
	public bool UseProxy
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return useProxy;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			useProxy = value;
		}
	}

	[DefaultValue("127.0.0.1")]
	public string ProxyIp
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return proxyIp;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			proxyIp = value;
		}
	}

	[DefaultValue(8888)]
	public int ProxyPort
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return proxyPort;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			proxyPort = value;
		}
	}

	[Obsolete]
	public int PrepayReasonCode
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return prepayReasonCode;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			prepayReasonCode = value;
		}
	}

	[Obsolete]
	public string PrepayReasonName
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return prepayReasonName;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			prepayReasonName = value;
		}
	}

	public string XmlInterfaceIp
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return xmlInterfaceIp;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			xmlInterfaceIp = value;
		}
	}

	public int XmlInterfacePort
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return xmlInterfacePort;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			xmlInterfacePort = value;
		}
	}

	public int ReportPort
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return reportPort;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			reportPort = value;
		}
	}

	public int CashierCode
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return cashierCode;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			cashierCode = value;
		}
	}

	public string CashierName
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return cashierName;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			cashierName = value;
		}
	}

	public string XmlInterfaceUser
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return xmlInterfaceUser;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			xmlInterfaceUser = value;
		}
	}

	public string XmlInterfacePassword
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return xmlInterfacePassword;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			xmlInterfacePassword = value;
		}
	}

	public long ChequeNumber
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return chequeNumber;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			chequeNumber = value;
		}
	}

	public int SeqNumber
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return seqNumber;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			seqNumber = value;
		}
	}

	public List<PaySystem> PaySystems
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return paySystems;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			paySystems = value;
		}
	}

	public string SendyUrl
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return sendyUrl;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			sendyUrl = value;
		}
	}

	public string LicenseUrl
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return licenseUrl;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			licenseUrl = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void SaveConfig(TerminalConfig config)
	{
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(TerminalConfig));
		using FileStream stream = new FileStream(Resources.LookupTable.xdt6ZLbFY1(11846), FileMode.Create);
		xmlSerializer.Serialize(stream, config);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static TerminalConfig LoadConfig()
	{
		if (!File.Exists(Resources.LookupTable.xdt6ZLbFY1(11846)))
		{
			return null;
		}
		TerminalConfig terminalConfig = null;
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(TerminalConfig));
		using (FileStream stream = new FileStream(Resources.LookupTable.xdt6ZLbFY1(11846), FileMode.Open))
		{
			terminalConfig = (TerminalConfig)xmlSerializer.Deserialize(stream);
		}
		if (terminalConfig.PaySystems.Count == 0)
		{
			terminalConfig.PaySystems.Add(new PaySystem
			{
				PayType = PayType.Sendy,
				DiscountCode = terminalConfig.OnlineDiscountCode,
				DiscountName = terminalConfig.OnlineDiscountName,
				IsActive = true
			});
			SaveConfig(terminalConfig);
		}
		return terminalConfig;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public TerminalConfig()
	{
		timeout = 20;
		checkInvoiceStatusInterval = 5;
		invoiceLifeTime = 10;
		onlineDiscountCode = 47;
		pdsInterfaceCode = 1;
		sendyCurrencyCode = 29;
		proxyIp = Resources.LookupTable.xdt6ZLbFY1(11870);
		proxyPort = 8888;
		prepayReasonCode = 4;
		paySystems = new List<PaySystem>();
	}
}
