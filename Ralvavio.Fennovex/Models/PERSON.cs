/*
 * Empty XML root PERSON; attributes and children are skipped when read.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("PERSON")]
    public class PERSON
    {
    }
}
