/*
 * Maps INTERFACES: repeated INTERFACE children form a list, and the current attribute is stored as
 * raw text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("INTERFACES")]
    public class INTERFACES
    {
        [XmlElementAttribute("INTERFACE")]
        public List<INTERFACE> INTERFACE { get; set; }

        [XmlAttributeAttribute("current")]
        public string Current { get; set; }
    }
}
