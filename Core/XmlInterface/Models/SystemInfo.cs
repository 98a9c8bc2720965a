/*
 * RK7 system-data XML shapes: ShiftNum and RestCode come from attributes, and CashGroup has no
 * members, so its contents are skipped on read.
 */
using System.Xml.Serialization;

namespace Core.XmlInterface.Models;

public class SystemInfo
{
    [XmlElement("CashGroup")]
    public CashGroup CashGroup { get; set; }

    [XmlElement("CommonShift")]
    public CommonShift CommonShift { get; set; }
}

public class CashGroup
{
}

public class CommonShift
{
    [XmlAttribute("ShiftNum")]
    public long ShiftNum { get; set; }
}

public class MidSystemInfo
{
    [XmlAttribute("RestCode")]
    public string RestCode { get; set; }
}
