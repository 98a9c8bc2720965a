/*
 * Maps CHECKLINES: repeated LINE children collect into a list, and the count attribute stays
 * unparsed text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("CHECKLINES")]
    public class CHECKLINES
    {
        [XmlElementAttribute("LINE")]
        public List<LINE> LINE { get; set; }

        [XmlAttributeAttribute("count")]
        public string Count { get; set; }
    }
}
