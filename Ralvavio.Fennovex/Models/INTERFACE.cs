/*
 * XML root INTERFACE holding a HOLDERS element and the integer interface attribute.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("INTERFACE")]
    public class INTERFACE
    {
        [XmlElementAttribute("HOLDERS")]
        public HOLDERS HOLDERS { get; set; }

        [XmlAttributeAttribute("interface")]
        public int Interface { get; set; }
    }
}
