/*
 * Maps CHECKTAXES to one TAX child and its count attribute as text.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("CHECKTAXES")]
    public class CHECKTAXES
    {
        [XmlElementAttribute("TAX")]
        public TAX TAX { get; set; }

        [XmlAttributeAttribute("count")]
        public string Count { get; set; }
    }
}
