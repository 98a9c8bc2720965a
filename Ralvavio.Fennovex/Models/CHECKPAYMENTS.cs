/*
 * Maps CHECKPAYMENTS: repeated PAYMENT children collect into a list, and the count attribute stays
 * as text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("CHECKPAYMENTS")]
    public class CHECKPAYMENTS
    {
        [XmlElementAttribute("PAYMENT")]
        public List<PAYMENT> PAYMENT { get; set; }

        [XmlAttributeAttribute("count")]
        public string Count { get; set; }
    }
}
