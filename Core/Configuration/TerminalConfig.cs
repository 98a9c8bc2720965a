/*
 * Holds a terminal's settings as XML-serializable properties and persists them to one file whose
 * path comes from the resource lookup table. SaveConfig and LoadConfig share a static lock around
 * file access, so a save and a load in this process cannot interleave. Loading returns null when
 * the file is absent. A loaded config with no pay systems gets one active Sendy entry built from
 * the online discount fields, and that entry is saved back at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Core.Sendy.Models.Requests;
namespace Core.Configuration;
public class TerminalConfig
{
	/// <summary>
	/// One payment method entry as stored in the PaySystems list, with the discount code and name
	/// that go with it and a flag that switches it on or off.
	/// </summary>
	public class PaySystem
	{
		private PayType payType;

		private bool isActive;

		private ushort discountCode;

		private string discountName;

		public PayType PayType
		{
			get
			{
				return payType;
			}
			set
			{
				payType = value;
			}
		}

		public bool IsActive
		{
			get
			{
				return isActive;
			}
			set
			{
				isActive = value;
			}
		}

		public ushort DiscountCode
		{
			get
			{
				return discountCode;
			}
			set
			{
				discountCode = value;
			}
		}

		public string DiscountName
		{
			get
			{
				return discountName;
			}
			set
			{
				discountName = value;
			}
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

	/// <summary>
	/// Starts as an empty list in the constructor; LoadConfig relies on an empty list to detect a
	/// config that still needs its default pay system.
	/// </summary>
	private List<PaySystem> paySystems;

	private string sendyUrl;

	private string licenseUrl;

	/// <summary>
	/// XmlSerializer does not write a property whose value equals its DefaultValue, so a serial
	/// number left at this value does not appear in the saved file.
	/// </summary>
	[DefaultValue("123456")]
	public string TerminalSerialNumber
	{
		get
		{
			return terminalSerialNumber;
		}
		set
		{
			terminalSerialNumber = value;
		}
	}

	public string Number
	{
		get
		{
			return number;
		}
		set
		{
			number = value;
		}
	}

	public string Code
	{
		get
		{
			return code;
		}
		set
		{
			code = value;
		}
	}

	public int Timeout
	{
		get
		{
			return timeout;
		}
		set
		{
			timeout = value;
		}
	}

	public int CheckInvoiceStatusInterval
	{
		get
		{
			return checkInvoiceStatusInterval;
		}
		set
		{
			checkInvoiceStatusInterval = value;
		}
	}

	public int InvoiceLifeTime
	{
		get
		{
			return invoiceLifeTime;
		}
		set
		{
			invoiceLifeTime = value;
		}
	}

	public ushort OnlineDiscountCode
	{
		get
		{
			return onlineDiscountCode;
		}
		set
		{
			onlineDiscountCode = value;
		}
	}

	public string OnlineDiscountName
	{
		get
		{
			return onlineDiscountName;
		}
		set
		{
			onlineDiscountName = value;
		}
	}

	public int PDSInterfaceCode
	{
		get
		{
			return pdsInterfaceCode;
		}
		set
		{
			pdsInterfaceCode = value;
		}
	}

	public string PDSInterfaceName
	{
		get
		{
			return pdsInterfaceName;
		}
		set
		{
			pdsInterfaceName = value;
		}
	}

	public int SendyCurrencyCode
	{
		get
		{
			return sendyCurrencyCode;
		}
		set
		{
			sendyCurrencyCode = value;
		}
	}

	public string SendyCurrencyName
	{
		get
		{
			return sendyCurrencyName;
		}
		set
		{
			sendyCurrencyName = value;
		}
	}

	/// <summary>
	/// With this attribute, UseProxy is written to the file only when it is true.
	/// </summary>
	[DefaultValue(false)]
	public bool UseProxy
	{
		get
		{
			return useProxy;
		}
		set
		{
			useProxy = value;
		}
	}

	[DefaultValue("127.0.0.1")]
	public string ProxyIp
	{
		get
		{
			return proxyIp;
		}
		set
		{
			proxyIp = value;
		}
	}

	[DefaultValue(8888)]
	public int ProxyPort
	{
		get
		{
			return proxyPort;
		}
		set
		{
			proxyPort = value;
		}
	}

	/// <summary>
	/// Still a settable property and still set in the constructor.
	/// </summary>
	[Obsolete]
	public int PrepayReasonCode
	{
		get
		{
			return prepayReasonCode;
		}
		set
		{
			prepayReasonCode = value;
		}
	}

	[Obsolete]
	public string PrepayReasonName
	{
		get
		{
			return prepayReasonName;
		}
		set
		{
			prepayReasonName = value;
		}
	}

	public string XmlInterfaceIp
	{
		get
		{
			return xmlInterfaceIp;
		}
		set
		{
			xmlInterfaceIp = value;
		}
	}

	public int XmlInterfacePort
	{
		get
		{
			return xmlInterfacePort;
		}
		set
		{
			xmlInterfacePort = value;
		}
	}

	public int ReportPort
	{
		get
		{
			return reportPort;
		}
		set
		{
			reportPort = value;
		}
	}

	public int CashierCode
	{
		get
		{
			return cashierCode;
		}
		set
		{
			cashierCode = value;
		}
	}

	public string CashierName
	{
		get
		{
			return cashierName;
		}
		set
		{
			cashierName = value;
		}
	}

	public string XmlInterfaceUser
	{
		get
		{
			return xmlInterfaceUser;
		}
		set
		{
			xmlInterfaceUser = value;
		}
	}

	public string XmlInterfacePassword
	{
		get
		{
			return xmlInterfacePassword;
		}
		set
		{
			xmlInterfacePassword = value;
		}
	}

	public long ChequeNumber
	{
		get
		{
			return chequeNumber;
		}
		set
		{
			chequeNumber = value;
		}
	}

	public int SeqNumber
	{
		get
		{
			return seqNumber;
		}
		set
		{
			seqNumber = value;
		}
	}

	public List<PaySystem> PaySystems
	{
		get
		{
			return paySystems;
		}
		set
		{
			paySystems = value;
		}
	}

	public string SendyUrl
	{
		get
		{
			return sendyUrl;
		}
		set
		{
			sendyUrl = value;
		}
	}

	public string LicenseUrl
	{
		get
		{
			return licenseUrl;
		}
		set
		{
			licenseUrl = value;
		}
	}

	/// <summary>
	/// Static, so every instance and both static methods share it for the one config file.
	/// </summary>
	private static readonly object fileLock = new object();

	/// <summary>
	/// FileMode.Create truncates any existing file, so each save replaces the whole document with
	/// the given config.
	/// </summary>
	public static void SaveConfig(TerminalConfig config)
	{
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(TerminalConfig));
		// The serializer is built outside the lock; only the file write is guarded.
		lock (fileLock)
		{
			using FileStream stream = new FileStream(Resources.LookupTable.GetString(11846), FileMode.Create);
			xmlSerializer.Serialize(stream, config);
		}
	}

	/// <summary>
	/// Returns null rather than throwing when the file does not exist, so callers must handle a
	/// missing config.
	/// </summary>
	public static TerminalConfig LoadConfig()
	{
		if (!File.Exists(Resources.LookupTable.GetString(11846)))
		{
			return null;
		}
		TerminalConfig terminalConfig = null;
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(TerminalConfig));
		// Held only while reading; it is released before the possible SaveConfig call further
		// down.
		lock (fileLock)
		using (FileStream stream = new FileStream(Resources.LookupTable.GetString(11846), FileMode.Open))
		{
			terminalConfig = (TerminalConfig)xmlSerializer.Deserialize(stream);
		}
		// Example: a config whose file has no pay systems and whose OnlineDiscountCode is 47 gets
		// one Sendy entry with DiscountCode 47 and IsActive true.
		if (terminalConfig.PaySystems.Count == 0)
		{
			terminalConfig.PaySystems.Add(new PaySystem
			{
				PayType = PayType.Sendy,
				DiscountCode = terminalConfig.OnlineDiscountCode,
				DiscountName = terminalConfig.OnlineDiscountName,
				IsActive = true
			});
			// Writes the added entry to disk so later loads find a non-empty list and skip this
			// step.
			SaveConfig(terminalConfig);
		}
		return terminalConfig;
	}

	/// <summary>
	/// XmlSerializer runs this parameterless constructor before applying the file's values, so
	/// these defaults remain for any element the file lacks.
	/// </summary>
	public TerminalConfig()
	{
		terminalSerialNumber = "123456";
		// Timeout 20, a status check interval of 5 and an invoice lifetime of 10 are defaults
		// whose units are set by the code that reads them.
		timeout = 20;
		checkInvoiceStatusInterval = 5;
		invoiceLifeTime = 10;
		onlineDiscountCode = 47;
		pdsInterfaceCode = 1;
		sendyCurrencyCode = 29;
		// Filled from the lookup table rather than from the ProxyIp DefaultValue attribute; the
		// serializer omits ProxyIp only when it equals the attribute's value.
		proxyIp = Resources.LookupTable.GetString(11870);
		proxyPort = 8888;
		prepayReasonCode = 4;
		paySystems = new List<PaySystem>();
	}
}
