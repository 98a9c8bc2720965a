/*
 * Maps an ITEM element carrying only a cardcode attribute as text.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("ITEM")]
    public class ITEM
    {
        [XmlAttributeAttribute("cardcode")]
        public string Cardcode { get; set; }
    }
}
