/*
 * Looks up two cards with CashStation.FindEmail, one by the online discount code and one by an
 * e-mail address. GetCardInfo must then show that only the first has that code as its discount and
 * is unlocked, while the second has no discount and a Summa of long.MaxValue.
 */
using Ralvavio.Fennovex.Example;
using Xunit;

namespace Ralvavio.Fennovex.Tests
{
    [Collection("dll")]
    public class RalvavioTests
    {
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
    }
}
