using System.Xml.Serialization;

namespace Core.License
{
    /// <summary>
    /// Лицензия: ответ сервера лицензий или данные ответа RK7.
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// These attributes affect XmlSerializer only. LicenseService fills this type from JSON,
        /// where property names are used.
        /// </summary>
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlElement("LicenseInstance")]
        public LicenseInstance LicenseInstance { get; set; }
    }

    public class LicenseInstance
    {
        [XmlAttribute("SeqNumber")]
        public int SeqNumber { get; set; }
    }
}
