/*
 * XML element DISCOUNT with a code attribute and a sum attribute read as a double.
 */
using System;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("DISCOUNT")]
    public class DISCOUNT
    {
        [XmlAttributeAttribute("code")]
        public string Code { get; set; }

        [XmlAttributeAttribute("sum")]
        public Double Sum { get; set; }
    }
}
