/*
 * Maps CHECKPERSONS to a single PERSON child rather than a list, alongside its count attribute
 * held as a string.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    /// <summary>
    /// modified by XMLSerializationGenerator.NET.
    /// </summary>
    [XmlRootAttribute("CHECKPERSONS")]
    public class CHECKPERSONS
    {
        [XmlElementAttribute("PERSON")]
        public PERSON PERSON { get; set; }

        [XmlAttributeAttribute("count")]
        public string Count { get; set; }
    }
}
