/*
 * Maps one PAYMENT of a check to attributes for identity, code, name, interface, payment type and
 * the two amounts bsum and sum. Id, Code, Uni and both amounts are parsed during deserialization,
 * so malformed text in any of them makes deserialization fail.
 */
using System;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    [XmlRootAttribute("PAYMENT")]
    public class PAYMENT
    {
        #region Attributes

        [XmlAttributeAttribute("id")]
        public Guid Id { get; set; }

        [XmlAttributeAttribute("code")]
        public int Code { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        [XmlAttributeAttribute("uni")]
        public int Uni { get; set; }

        [XmlAttributeAttribute("interface")]
        public string Interface { get; set; }

        [XmlAttributeAttribute("paytype")]
        public string Paytype { get; set; }

        [XmlAttributeAttribute("bsum")]
        public Double Bsum { get; set; }

        [XmlAttributeAttribute("sum")]
        public Double Sum { get; set; }

        #endregion
    }
}
