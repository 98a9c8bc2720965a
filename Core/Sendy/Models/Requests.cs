/*
 * Declares request enumerations: PaySystem serializes through Json.NET as its EnumMember strings,
 * while PayType and Printer keep default integer numbering.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Core.Sendy.Models.Requests;

[JsonConverter(typeof(StringEnumConverter))]
public enum PaySystem
{
    [EnumMember(Value = "sendy")]
    Sendy,
    [EnumMember(Value = "sbp")]
    Sbp
}

public enum PayType
{
    None,
    Sendy,
    WeChat,
    AliPay,
    Sbp
}

public enum Printer
{
    Plain42,
    Plain48
}
