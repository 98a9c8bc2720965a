/*
 * Maps a HOLDERS element whose repeated ITEM children, each carrying a card code, gather into one
 * list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    /// <summary>
    /// modified by XMLSerializationGenerator.NET.
    /// </summary>
    [XmlRootAttribute("HOLDERS")]
    public class HOLDERS
    {
        [XmlElementAttribute("ITEM")]
        public List<ITEM> ITEM { get; set; }
    }
}
