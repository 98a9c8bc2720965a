/*
 * Maps one LINE of a check: a LINETAXES child and attributes for identity, code, name, price,
 * category, print, quantity, sum and parent link. The type attribute stays raw text and is mapped
 * to LineType only through TypeEnum. When that parse fails, TypeEnum falls back to Unknown.
 */
using System;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    /// <summary>
    /// modified by XMLSerializationGenerator.NET.
    /// </summary>
    [XmlRootAttribute("LINE")]
    public class LINE
    {
        [XmlElementAttribute("LINETAXES")]
        public LINETAXES LINETAXES { get; set; }

        #region Attributes

        [XmlAttributeAttribute("id")]
        public Guid Id { get; set; }

        [XmlAttributeAttribute("code")]
        public int Code { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        [XmlAttributeAttribute("uni")]
        public int Uni { get; set; }

        [XmlAttributeAttribute("type")]
        public string Type { get; set; }
        /// <summary>
        /// Recomputed on each read and skipped by XmlSerializer as read-only; "combo" parses to
        /// LineType.combo, while null or unmatched text gives Unknown.
        /// </summary>
        public LineType TypeEnum
        {
            get
            {
                var f = Enum.TryParse(Type, out LineType result);
                return f ? result : LineType.Unknown;
            }
        }

        [XmlAttributeAttribute("price")]
        public Double Price { get; set; }

        [XmlAttributeAttribute("categ_id")]
        public string Categ_id { get; set; }

        [XmlAttributeAttribute("categ")]
        public string Categ { get; set; }

        [XmlAttributeAttribute("servprint_id")]
        public string Servprint_id { get; set; }

        /// <summary>
        /// Quantity and Sum are doubles, so they carry fractional amounts and binary rounding.
        /// </summary>
        [XmlAttributeAttribute("quantity")]
        public Double Quantity { get; set; }

        [XmlAttributeAttribute("sum")]
        public Double Sum { get; set; }

        [XmlAttributeAttribute("parent")]
        public int Parent { get; set; }

        #endregion
    }

    /// <summary>
    /// Lowercase member names match lowercase type text because this TryParse overload is
    /// case-sensitive; "Dish" would map to Unknown.
    /// </summary>
    public enum LineType
    {
        Unknown = -1,
        dish = 0,
        modify = 1,
        ticket = 2,
        combo = 3,
        check = 4,
    }
}
