/*
 * Maps LINETAXES under a LINE to one TAX child and a count attribute stored as text.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    /// <summary>
    /// modified by XMLSerializationGenerator.NET.
    /// </summary>
    [XmlRootAttribute("LINETAXES")]
    public class LINETAXES
    {
        [XmlElementAttribute("TAX")]
        public TAX TAX { get; set; }

        [XmlAttributeAttribute("count")]
        public string Count { get; set; }
    }
}
