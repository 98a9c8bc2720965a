using System.Text;
using System.Xml.Linq;
using Ralvavio.Fennovex.Example;
using Xunit;

namespace Ralvavio.Fennovex.Tests
{
    [Collection("dll")]
    public class RalvavioTests
    {
        private const string SaleWithoutPds = @"<?xml version=""1.0"" encoding=""utf-8""?>
<CHECK stationcode=""1"" restaurantcode=""1"" chmode=""1"" shiftnum=""5"">
  <EXTINFO><INTERFACES><INTERFACE interface=""9""><HOLDERS><ITEM cardcode=""123""/></HOLDERS></INTERFACE></INTERFACES></EXTINFO>
  <CHECKDATA checknum=""10"" orderguid=""{6F9619FF-8B86-D011-B42D-00C04FC964FF}"">
    <CHECKPAYMENTS><PAYMENT code=""29"" interface=""1"" sum=""100""/></CHECKPAYMENTS>
  </CHECKDATA>
</CHECK>";

        private const string BillWithoutOnlineDiscount = @"<?xml version=""1.0"" encoding=""utf-8""?>
<CHECK stationcode=""1"" restaurantcode=""1"" chmode=""6"" shiftnum=""5"">
  <CHECKDATA checknum=""11"" orderguid=""{6F9619FF-8B86-D011-B42D-00C04FC964FE}"">
    <CHECKLINES><LINE type=""check"" sum=""250""/></CHECKLINES>
    <CHECKDISCOUNTS><DISCOUNT code=""3"" sum=""10""/></CHECKDISCOUNTS>
  </CHECKDATA>
</CHECK>";

        [Fact]
        public void CardOfTheOnlineDiscountCodeGetsThatDiscount_OtherCardsAnUnlimitedSum()
        {
            Assert.Equal(0, CashStation.FindEmail(StartedDll.OnlineDiscountCode.ToString(), out var codeCard));
            Assert.Equal(0, CashStation.FindEmail("guest@example.com", out var mailCard));
            Assert.NotEqual(codeCard.CardID, mailCard.CardID);

            Assert.Equal(0, CashStation.GetCardInfo(codeCard.CardID, out var codeInfo, out _));
            Assert.Equal(StartedDll.OnlineDiscountCode, codeInfo.Discount);
            Assert.Equal(0, codeInfo.Locked);

            Assert.Equal(0, CashStation.GetCardInfo(mailCard.CardID, out var mailInfo, out _));
            Assert.Equal(0, mailInfo.Discount);
            Assert.Equal(long.MaxValue, mailInfo.Summa);
        }

        [Fact]
        public void SaleWithoutThePdsInterfaceAnswersAnError()
        {
            Assert.Equal(1, CashStation.Transactions(Encoding.UTF8.GetBytes(SaleWithoutPds), out string outBuf));
            XElement response = XDocument.Parse(outBuf).Root;
            Assert.Equal("TRRESPONSE", response.Name.LocalName);
            Assert.StartsWith("Не найден интерфейс ПДС", (string)response.Attribute("err_text"));
        }

        [Fact]
        public void BillWithoutTheOnlineDiscountIsIgnored()
        {
            Assert.Equal(0, CashStation.Transactions(Encoding.UTF8.GetBytes(BillWithoutOnlineDiscount), out string outBuf));
            Assert.Null(outBuf);
        }
    }
}
