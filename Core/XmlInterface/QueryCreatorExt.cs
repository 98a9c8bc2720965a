using System;
using System.Xml;
using JALREREN.Rk7.Xml.QueryCreator;

namespace Core.XmlInterface
{
/// <summary>
  /// Создает внутренние части XML-запросов к интерфейсу хостов.
  /// </summary>
  public class QueryCreatorExt
  {
    /// <summary>
    /// Создает часть запроса для внесения предоплаты.
    /// </summary>
    /// <param name="orderGuid">GUID заказа.</param>
    /// <param name="sum">Сумма предоплаты.</param>
    /// <param name="virtualCardCode">Код виртуальной карты для предоплаты.</param>
    /// <param name="currencyCode">Код валюты.</param>
    /// <param name="prepayReasonCode">Код причины предоплаты.</param>
    /// <param name="licenseToken">Токен лицензии для аутентификации на сервере.</param>
    /// <param name="restCode">Код ресторана.</param>
    /// <param name="seqNumber">Порядковый номер выполнения операции.</param>
    /// <returns>XML-документ запроса на внесение предоплаты.</returns>
    public static XmlDocument CreatePrepay(Guid orderGuid, int sum, string virtualCardCode, 
      int currencyCode, int prepayReasonCode, string licenseToken, string restCode, int seqNumber)
    {

      XmlElement baseElement;
      // CreateHeader returns the document and hands back its command element; every part below is
      // attached to that element.
      XmlDocument doc = XmlQueryCreator.CreateHeader(out baseElement);
      baseElement.SetAttribute("command", "AddPrepay");

      XmlElement licensePartElement = doc.CreateElement("LicensePart");
      baseElement.AppendChild(licensePartElement);
      // The anchor is looked up from restCode on every call; nothing is cached here.
      string anchor = Core.License.LicenseService.GetAnchor(restCode);
      licensePartElement.SetAttribute("Anchor", anchor);
      licensePartElement.SetAttribute("LicenceToken", licenseToken);

      // InstanceSeqNumber goes inside LicensePart, not under the command element; its guid is the
      // application's AppGuid.
      XmlElement instanceSeqNumberElement = doc.CreateElement("InstanceSeqNumber");
      licensePartElement.AppendChild(instanceSeqNumberElement);
      instanceSeqNumberElement.SetAttribute("guid", Core.License.LicenseService.AppGuid);
      instanceSeqNumberElement.SetAttribute("SeqNumber", seqNumber.ToString());

      XmlElement orderElement = doc.CreateElement("Order");
      baseElement.AppendChild(orderElement);
      // Format "B" plus ToUpper gives braces and upper-case hex, e.g.
      // {0F8FAD5B-D9CB-469F-A165-70867728950E}.
      orderElement.SetAttribute("guid", orderGuid.ToString("B").ToUpper());

      XmlElement prepaySumsElement = doc.CreateElement("PrepaySums");
      baseElement.AppendChild(prepaySumsElement);
      XmlElement sumElement = doc.CreateElement("Sum");
      prepaySumsElement.AppendChild(sumElement);
      sumElement.SetAttribute("code", currencyCode.ToString());
      // sum is an int written as is, with no decimal conversion here, so the caller decides the
      // unit.
      sumElement.SetAttribute("sum", sum.ToString());
      sumElement.SetAttribute("virtualCardCode", virtualCardCode);

      XmlElement prepayReasonElement = doc.CreateElement("PrepayReason");
      // PrepayReason is nested inside Sum rather than the command element, so the reason belongs
      // to that sum.
      sumElement.AppendChild(prepayReasonElement);
      prepayReasonElement.SetAttribute("code", prepayReasonCode.ToString());

      return doc;
    }

    /// <summary>
    /// Создает часть запроса для полной оплаты заказа.
    /// </summary>
    /// <param name="orderGuid">GUID заказа.</param>
    /// <param name="sum">Сумма оплаты.</param>
    /// <param name="virtualCardCode">Код виртуальной карты.</param>
    /// <param name="currencyCode">Код валюты.</param>
    /// <param name="interfaceCode">Код способа расчета.</param>
    /// <param name="stationCode">Код кассового аппарата.</param>
    /// <param name="cashierCode">Код кассира.</param>
    /// <param name="licenseToken">Токен лицензии.</param>
    /// <param name="restCode">Код ресторана.</param>
    /// <param name="seqNumber">Порядковый номер запроса.</param>
    /// <returns>XML-документ запроса.</returns>
    public static XmlDocument CreatePay(Guid orderGuid, int sum, string virtualCardCode,
      int currencyCode, int interfaceCode, int stationCode, int cashierCode, string licenseToken, 
      string restCode, int seqNumber)
    {
      XmlElement baseElement;
      XmlDocument doc = XmlQueryCreator.CreateHeader(out baseElement);
      baseElement.SetAttribute("command", "Pay");

      XmlElement licensePartElement = doc.CreateElement("LicensePart");
      baseElement.AppendChild(licensePartElement);
      string anchor = Core.License.LicenseService.GetAnchor(restCode);
      licensePartElement.SetAttribute("Anchor", anchor);
      licensePartElement.SetAttribute("LicenceToken", licenseToken);

      XmlElement instanceSeqNumberElement = doc.CreateElement("InstanceSeqNumber");
      licensePartElement.AppendChild(instanceSeqNumberElement);
      instanceSeqNumberElement.SetAttribute("guid", Core.License.LicenseService.AppGuid);
      instanceSeqNumberElement.SetAttribute("SeqNumber", seqNumber.ToString());

      XmlElement orderElement = doc.CreateElement("Order");
      // The attribute is set before appending here; the order of these two calls does not change
      // the output.
      orderElement.SetAttribute("guid", orderGuid.ToString("B").ToUpper());
      baseElement.AppendChild(orderElement);

      // Unlike the prepay request, PaySums carries code, sum and card itself, with no Sum child
      // element.
      XmlElement paySumsElement = doc.CreateElement("PaySums");
      paySumsElement.SetAttribute("code", currencyCode.ToString());
      paySumsElement.SetAttribute("sum", sum.ToString());
      paySumsElement.SetAttribute("virtualCardCode", virtualCardCode);
      XmlElement payTypeElement = doc.CreateElement("PayType");
      // interfaceCode goes into PayType as the payment method code; currencyCode is the separate
      // code on PaySums.
      payTypeElement.SetAttribute("code", interfaceCode.ToString());
      paySumsElement.AppendChild(payTypeElement);
      // Children end up under the command in append order: LicensePart, Order, PaySums, Station,
      // Cashier.
      baseElement.AppendChild(paySumsElement);


      XmlElement stationElement = doc.CreateElement("Station");
      stationElement.SetAttribute("code", stationCode.ToString());
      baseElement.AppendChild(stationElement);

      XmlElement cashierElement = doc.CreateElement("Cashier");
      cashierElement.SetAttribute("code", cashierCode.ToString());
      baseElement.AppendChild(cashierElement);

      return doc;
    }

    /// <summary>
    /// Создает XML-документ с сообщением для официанта.
    /// </summary>
    /// <param name="message">Текст сообщения.</param>
    /// <returns>XML-документ с сообщением.</returns>
    public static XmlDocument CreateWaiterMessage(string message)
    {
      XmlElement baseElement;
      XmlDocument doc = XmlQueryCreator.CreateHeader(out baseElement);
      baseElement.SetAttribute("command", "ShowMessage"); //Код команды.

      // The text is an attribute, so quotes, ampersands and angle brackets are escaped when the
      // document is written.
      baseElement.SetAttribute("message", message); //Текст сообщения.
      baseElement.SetAttribute("messagesType", "WaiterDialog"); //Тип сообщения - здесь диалоговое.

      return doc;
    }

    /// <summary>
    /// Создает XML-документ запроса к серверу для регистрации лицензии и получения порядкового номера.
    /// </summary>
    /// <param name="info">Информация о лицензии.</param>
    /// <param name="restCode">Код ресторана.</param>
    /// <returns>XML-документ регистрации.</returns>
    public static XmlDocument GetXMLLicenseInstanceSeqNumber(Core.License.LicenseInfo info, string restCode)
    {
      XmlElement baseElement;
      XmlDocument doc = XmlQueryCreator.CreateHeader(out baseElement);
      baseElement.SetAttribute("command", "RegisterClientIntegrationAndGetLicenseInstanceSeqNumber"); //Код команды.

      XmlElement licensePartElement = doc.CreateElement("LicensePart");
      baseElement.AppendChild(licensePartElement);
      
      string anchor = Core.License.LicenseService.GetAnchor(restCode);
      licensePartElement.SetAttribute("Anchor", anchor);
      // Here the license id serves as the token; the payment requests take the token as a
      // parameter.
      licensePartElement.SetAttribute("LicenceToken", info.Id);

      XmlElement instanceSeqNumberElement = doc.CreateElement("InstanceSeqNumber");
      licensePartElement.AppendChild(instanceSeqNumberElement);
      // No SeqNumber attribute is sent, because this request is the one that obtains the sequence
      // number.
      instanceSeqNumberElement.SetAttribute("guid", Core.License.LicenseService.AppGuid);

      return doc;
    }
  }
}
