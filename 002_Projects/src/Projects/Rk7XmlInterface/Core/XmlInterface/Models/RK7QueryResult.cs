using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Core.XmlInterface.Models;

[XmlRoot("RK7QueryResult")]
public class RK7QueryResultBase
{
    [XmlAttribute("Status")]
    public string Status { get; set; }

    [XmlAttribute("ErrorText")]
    public string ErrorText { get; set; }
}

/// <summary>
/// Ответ с одним элементом данных, каким бы ни было его имя.
/// </summary>
[XmlRoot("RK7QueryResult")]
public class RK7QueryResult<T> : RK7QueryResultBase
{
    [XmlAnyElement]
    public XmlElement Data { get; set; }

    [XmlIgnore]
    public T AnyData => Data == null
        ? default
        : (T)new XmlSerializer(typeof(T), new XmlRootAttribute(Data.Name)).Deserialize(new XmlNodeReader(Data));
}

[XmlRoot("RK7QueryResult")]
public class RK7QueryResultRef<T> : RK7QueryResultBase
{
    [XmlElement("RK7Reference")]
    public RK7Reference<T> RK7Reference { get; set; }
}

public class RK7Reference<T>
{
    [XmlArray("Items")]
    [XmlArrayItem("Item")]
    public List<T> Items { get; set; }
}
