/*
 * Empty XML root CATEG; attributes and children are skipped when read.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("CATEG")]
    public class CATEG
    {
    }
}
