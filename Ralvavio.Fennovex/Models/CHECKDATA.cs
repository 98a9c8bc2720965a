/*
 * Maps the CHECKDATA element of a check: child groups for persons, lines, categories, discounts,
 * payments and taxes, plus check-level attributes read by XmlSerializer. Attributes typed as int,
 * DateTime and Guid are parsed during deserialization, so malformed text in one of them makes
 * deserialization fail. Attributes typed as string pass through as text without checks.
 */
using System;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    /// <summary>
    /// modified by XMLSerializationGenerator.NET.
    /// </summary>
    [XmlRootAttribute("CHECKDATA")]
    public class CHECKDATA
    {
        [XmlElementAttribute("CHECKPERSONS")]
        public CHECKPERSONS CHECKPERSONS { get; set; }

        [XmlElementAttribute("CHECKLINES")]
        public CHECKLINES CHECKLINES { get; set; }

        [XmlElementAttribute("CHECKCATEGS")]
        public CHECKCATEGS CHECKCATEGS { get; set; }

        [XmlElementAttribute("CHECKDISCOUNTS")]
        public CHECKDISCOUNTS CHECKDISCOUNTS { get; set; }

        [XmlElementAttribute("CHECKPAYMENTS")]
        public CHECKPAYMENTS CHECKPAYMENTS { get; set; }

        [XmlElementAttribute("CHECKTAXES")]
        public CHECKTAXES CHECKTAXES { get; set; }

        /// <summary>
        /// Parsed as an integer; if the attribute is absent, the property keeps its default of 0.
        /// </summary>
        [XmlAttributeAttribute("checknum")]
        public int Checknum { get; set; }

        [XmlAttributeAttribute("tablename")]
        public string Tablename { get; set; }

        /// <summary>
        /// Общее время начала обслуживания
        /// </summary>
        [XmlAttributeAttribute("startservice")]
        public DateTime Startservice { get; set; }

        /// <summary>
        /// Общее время закрытия чека
        /// </summary>
        [XmlAttributeAttribute("closedatetime")]
        public DateTime Closedatetime { get; set; }

        /// <summary>
        /// Ordernum and Guests stay strings, so their numeric content is never checked here.
        /// </summary>
        [XmlAttributeAttribute("ordernum")]
        public string Ordernum { get; set; }

        [XmlAttributeAttribute("guests")]
        public string Guests { get; set; }

        [XmlAttributeAttribute("orderguid")]
        public Guid Orderguid { get; set; }

        [XmlAttributeAttribute("checkguid")]
        public Guid Checkguid { get; set; }

        /// <summary>
        /// Order_cat and Order_type are kept as raw text and have no enum mapping, unlike chmode on
        /// the root.
        /// </summary>
        [XmlAttributeAttribute("order_cat")]
        public string Order_cat { get; set; }

        [XmlAttributeAttribute("order_type")]
        public string Order_type { get; set; }
    }
}
