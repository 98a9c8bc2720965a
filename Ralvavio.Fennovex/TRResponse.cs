/*
 * Serializable error response whose root element name comes from TRResponseCreator.RootNodeName,
 * with error_code and err_text attributes.
 */
using System.Xml.Serialization;

namespace Ralvavio.Fennovex
{
    [XmlRootAttribute(TRResponseCreator.RootNodeName)]
    public class TRResponse
    {
        [XmlAttributeAttribute("error_code")]
        public int ErrorCode { get; set; }

        [XmlAttributeAttribute("err_text")]
        public string ErrorText { get; set; }
    }
}
