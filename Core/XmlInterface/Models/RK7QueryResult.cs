using System.Collections.Concurrent;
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
    // A serializer made with a root override is not cached by the framework: keep one per element name.
    private static readonly ConcurrentDictionary<string, XmlSerializer> Serializers = new ConcurrentDictionary<string, XmlSerializer>();

    /// <summary>
    /// Takes whichever single element follows the root, so one class serves responses whose data
    /// element is named differently.
    /// </summary>
    [XmlAnyElement]
    public XmlElement Data { get; set; }

    /// <summary>
    /// Deserialized again on every read, with the captured element's own name as root; a null Data
    /// gives default(T).
    /// </summary>
    [XmlIgnore]
    public T AnyData => Data == null
        ? default
        : (T)Serializers.GetOrAdd(Data.Name, name => new XmlSerializer(typeof(T), new XmlRootAttribute(name))).Deserialize(new XmlNodeReader(Data));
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
