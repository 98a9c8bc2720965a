/*
 * Maps a CHECKCATEGS XML element holding one CATEG child and its count attribute, kept as unparsed
 * text.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("CHECKCATEGS")]
    public class CHECKCATEGS
    {
        [XmlElementAttribute("CATEG")]
        public CATEG CATEG { get; set; }

        [XmlAttributeAttribute("count")]
        public string Count { get; set; }
    }
}
