/*
 * Empty XML root TAX; attributes and children are skipped when read.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("TAX")]
    public class TAX
    {
    }
}
