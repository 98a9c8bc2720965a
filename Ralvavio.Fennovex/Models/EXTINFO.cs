/*
 * Maps EXTINFO, extra check data: an INTERFACES block and a reservation attribute kept as text.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("EXTINFO")]
    public class EXTINFO
    {
        [XmlElementAttribute("INTERFACES")]
        public INTERFACES INTERFACES { get; set; }

        [XmlAttributeAttribute("reservation")]
        public string Reservation { get; set; }
    }
}
