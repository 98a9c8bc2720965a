/*
 * Root model for a CHECK document read by XmlSerializer: EXTINFO and CHECKDATA hold the nested
 * data. The remaining attributes describe the station, restaurant, cash server, creation time,
 * locale and shift. The chmode attribute is stored as raw text and turned into a ChMode value only
 * when ChModeEnum is read, so an unrecognized mode does not stop deserialization.
 */
using System;
using System.Xml.Serialization;

namespace Ralvavio.Fennovex.Models
{
    /// <summary>
    /// Буфер входных чеков.
    /// modified by XMLSerializationGenerator.NET.
    /// </summary>
    [XmlRootAttribute("CHECK")]
    public class InpBufCheck
    {
        [XmlElementAttribute("EXTINFO")]
        public EXTINFO EXTINFO { get; set; }

        [XmlElementAttribute("CHECKDATA")]
        public CHECKDATA CHECKDATA { get; set; }

        #region Реализация общего интерфейса

        #region Attributes

        [XmlAttributeAttribute("stationcode")]
        public int Stationcode { get; set; }

        /// <summary>
        /// Код ресторана
        /// </summary>
        [XmlAttributeAttribute("restaurantcode")]
        public int Restaurantcode { get; set; }

        /// <summary>
        /// Системное имя кассы или ее закрепленный номер
        /// </summary>
        [XmlAttributeAttribute("cashservername")]
        public string Cashservername { get; set; }

        /// <summary>
        /// Дата и время создания
        /// </summary>
        [XmlAttributeAttribute("generateddatetime")]
        public DateTime Generateddatetime { get; set; }

        [XmlAttributeAttribute("chmode")]
        public string Chmode { get; set; }
        /// <summary>
        /// Recomputed on every read, and XmlSerializer skips it because it is read-only.
        /// Enum.TryParse matches a member name, so "XMLchmodeSale" gives XMLchmodeSale; a failed
        /// parse, for example on null, returns Unknown.
        /// </summary>
        public ChMode ChModeEnum
        {
            get
            {
                var f = Enum.TryParse(Chmode, out ChMode result);
                return f ? result : ChMode.Unknown;
            }
        }

        [XmlAttributeAttribute("locale")]
        public string Locale { get; set; }

        /// <summary>
        /// Shiftdate and Shiftnum are parsed as DateTime and int, so malformed values make the
        /// whole CHECK document fail to deserialize.
        /// </summary>
        [XmlAttributeAttribute("shiftdate")]
        public DateTime Shiftdate { get; set; }

        [XmlAttributeAttribute("shiftnum")]
        public int Shiftnum { get; set; }

        #endregion

        #endregion
    }

    /// <summary>
    /// Unknown (-1) lies outside the numbered codes 0 to 13 and is what ChModeEnum returns when
    /// parsing fails.
    /// </summary>
    public enum ChMode
    {
        Unknown = -1,
        XMLchmodeNotCheck = 0,
        XMLchmodeSale = 1,
        XMLchmodeSaleRollback = 2,
        XMLchmodeReturn = 3,
        XMLchmodeReturnRollback = 4,
        XMLchmodeOrderEditing = 5,
        XMLchmodeOrderBill = 6,
        XMLchmodeOrderCalc = 7,
        XMLchmodePrintCardInfo = 8,
        XMLchmodeInitEntranceCardOrder = 9,
        XMLchmodePrintAfterTransaction = 10,
        XMLchmodeServPrint = 11,
        XMLchmodeCancelBill = 12,
        XMLchmodeBeforeReceipt = 13,
    }
}
