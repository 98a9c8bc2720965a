/*
 * Maps CHECKDISCOUNTS: each repeated DISCOUNT child lands in one list, with the declared count
 * kept as text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("CHECKDISCOUNTS")]
    public class CHECKDISCOUNTS
    {
        [XmlElementAttribute("DISCOUNT")]
        public List<DISCOUNT> DISCOUNT { get; set; }

        [XmlAttributeAttribute("count")]
        public string Count { get; set; }
    }
}
