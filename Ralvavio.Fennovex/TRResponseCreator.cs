using System.Xml;
using JALREREN.XmlSerializator;

namespace Ralvavio.Fennovex
{
    /// <summary>
    /// Class for xml ffm response creation.
    /// </summary>
    public static class TRResponseCreator
    {
        /// <summary>
        /// The name of xml root node.
        /// </summary>
        public const string RootNodeName = "TRRESPONSE";

        /// <summary>
        /// Creates an error response.
        /// </summary>
        /// <param name="errorText">Error text for response.</param>
        /// <returns>Error response xml.</returns>
        public static XmlDocument CreateError(string errorText)
        {
            var xmlDoc = new XmlDocument();

            // The declaration must be the first child. XmlDocument rejects inserting it after the
            // root element.
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));

            XmlElement root = xmlDoc.CreateElement(RootNodeName);
            xmlDoc.AppendChild(root);

            // -1 marks an error. CreateErrorWithModelling sets the same code.
            root.SetAttribute("error_code", "-1");
            root.SetAttribute("err_text", errorText);

            return xmlDoc;
        }

        /// <summary>
        /// Создает ответ с данными для печати на кассе.
        /// </summary>
        /// <param name="qr">Данные QR-кода.</param>
        /// <param name="text">Текст для печати.</param>
        /// <returns>Xml ответа.</returns>
        public static XmlDocument CreateQR(string qr, string text)
        {
            var xmlDoc = new XmlDocument();

            // The declaration is added before the root for the same reason as in CreateError.
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));

            XmlElement root = xmlDoc.CreateElement(RootNodeName);
            xmlDoc.AppendChild(root);

            // <PRINTDOCUMENT>

            XmlElement pd = xmlDoc.CreateElement("PRINTDOCUMENT");
            // DocumentElement is the root appended above. Without that append it would be null
            // here.
            xmlDoc.DocumentElement.AppendChild(pd);

            // <DOCUMENTDATA>

            XmlElement dd = xmlDoc.CreateElement("DOCUMENTDATA");
            pd.AppendChild(dd);

            // <TEXT00></TEXT00>

            XmlElement text00 = xmlDoc.CreateElement("TEXT00");
            dd.AppendChild(text00);
            // InnerText escapes markup, so '<' or '&' in the text stays literal.
            text00.InnerText = text;

            // <QRCODE></QRCODE>

            XmlElement qrcode1 = xmlDoc.CreateElement("QRCODE");
            // Output order follows append order, so TEXT00 comes before QRCODE.
            dd.AppendChild(qrcode1);
            qrcode1.InnerText = qr;

            return xmlDoc;
        }

        /// <summary>
        /// Carries the same code and text as CreateError, but built from TRResponse and returned as
        /// a string.
        /// </summary>
        public static string CreateErrorWithModelling(string errorText) =>
            XmlSerializator.Serialize(new TRResponse { ErrorCode = -1, ErrorText = errorText });
    }
}
