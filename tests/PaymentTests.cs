/*
 * Drives payments through CashStation.Transactions with checks built by StartedDll.Check, then
 * asserts on three sides: the XML answer, the request lines that the Sendy server logged, and the
 * invoice rows in DBContext. The helpers build on one another. PrintBill creates an invoice and
 * reads its number from the printed QR. PayBill then pays that QR as the guest and waits for the
 * watcher. SellWithToken charges a fresh guest token and reads the invoice number from the logged
 * charge. The class shares its StartedDll with the other classes of the "dll" collection, which
 * xUnit runs one test at a time, so a test that changes shared state, such as Sendy.Backdate, must
 * restore it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Core.DB;
using Ralvavio.Fennovex.Example;
using Xunit;

namespace Ralvavio.Fennovex.Tests
{
    /// <summary>
    /// The payments through Ralvavio.TransactionsEx and the invoice watcher, against the stand-ins.
    /// </summary>
    [Collection("dll")]
    public class PaymentTests
    {
        /// <summary>
        /// Check kinds passed as the first argument of StartedDll.Check; each test also uses its
        /// own check number and a new order Guid, so the lines it looks up belong to it.
        /// </summary>
        private const int Sale = 1, SaleRollback = 2, Return = 3, Bill = 6, CancelBill = 12;

        /// <summary>The PDS interface's entry with no card in its holders.</summary>
        private const string NoCards = @"<EXTINFO><INTERFACES><INTERFACE interface=""1""><HOLDERS/></INTERFACE></INTERFACES></EXTINFO>";

        /// <summary>250 to pay: the check and ticket lines count, the dish line does not.</summary>
        private const string BillData = @"<CHECKLINES><LINE type=""check"" sum=""200""/><LINE type=""ticket"" sum=""50""/><LINE type=""dish"" sum=""900""/></CHECKLINES>
<CHECKDISCOUNTS><DISCOUNT code=""47"" sum=""0""/></CHECKDISCOUNTS>";

        private readonly StartedDll _dll;

        public PaymentTests(StartedDll dll)
        {
            _dll = dll;
        }

        private static void Accepted(byte[] check)
        {
            // A result of 0 means the check was accepted; the output is not looked at.
            Assert.Equal(0, CashStation.Transactions(check, out _));
        }

        /// <summary>The err_text of the TRRESPONSE that refuses the check.</summary>
        private static string Refusal(byte[] check)
        {
            // A result of 1 means refused, and the output is then an XML answer whose root carries
            // err_text.
            Assert.Equal(1, CashStation.Transactions(check, out string outBuf));
            return (string)XDocument.Parse(outBuf).Root.Attribute("err_text");
        }

        /// <summary>The stand-in's line of the first request that mentions the text.</summary>
        private string Served(string text)
        {
            // First throws when no logged line contains the text, so a request that was never sent
            // fails the test here rather than at a later assert.
            return _dll.SendyRequests().Split('\n').First(line => line.Contains(text));
        }

        /// <summary>The stand-in's line of the charge with the guest token.</summary>
        private string Charge(string token)
        {
            return Served(@"""GuestToken"":""" + token);
        }

        /// <summary>Prints the bill and answers the number of its invoice, from its QR.</summary>
        private string PrintBill(Guid order, int checkNum, out XElement document)
        {
            Assert.Equal(0, CashStation.Transactions(StartedDll.Check(Bill, order, checkNum, BillData), out string outBuf));
            document = XDocument.Parse(outBuf).Root;
            // The QR is the terminal's QR plus the invoice number, so the number is what follows
            // "SENDY-T1-": a QR of SENDY-T1-42 gives "42".
            return document.Descendants("QRCODE").Single().Value.Substring("SENDY-T1-".Length);
        }

        /// <summary>Prints the bill, the guest pays its QR, and the watcher records it paid.</summary>
        private string PayBill(Guid order, int checkNum)
        {
            string number = PrintBill(order, checkNum, out _);
            // Pays the invoice on the guest's side, which marks it paid on the server without
            // going through the dll.
            _dll.Guest("pay", "SENDY-T1-" + number);
            // The payment reaches the database only through the watcher, on its own time, so the
            // test waits for it instead of checking at once.
            StartedDll.WaitUntil(() => DBContext.IsInvoiceAlreadyPayed(order.ToString(), checkNum));
            return number;
        }

        /// <summary>A sale with a new guest token: answers the token and the number of its invoice.</summary>
        private string SellWithToken(Guid order, int checkNum, string payments, out string number)
        {
            string token = _dll.GuestToken();
            Accepted(StartedDll.Check(Sale, order, checkNum, payments, StartedDll.Cards(token)));
            // The logged charge carries the request body, where the invoice number follows
            // "Number":.
            number = Regex.Match(Charge(token), @"""Number"":(\d+)").Groups[1].Value;
            return token;
        }

        [Fact]
        public void BillOfAnOrderWithTheOnlineDiscountPrintsTheQrOfAnInvoiceForTheCheckSum()
        {
            string number = PrintBill(Guid.NewGuid(), 201, out XElement document);

            Assert.Equal("Оплата Sendy", document.Descendants("TEXT00").Single().Value);
            // A logged line holds both the request and the answer, so the line found by the QR in
            // the answer also shows the requested Amount: 200 + 50 = 250, sent as 25000.
            Assert.Contains(@"""Amount"":25000,", Served($@"""QR"":""SENDY-T1-{number}"""));
        }

        [Fact]
        public void CancelBillCancelsTheInvoice_OneAlreadyCanceledIsMarkedCanceledHere()
        {
            var order = Guid.NewGuid();
            string number = PrintBill(order, 202, out _);
            byte[] cancel = StartedDll.Check(CancelBill, order, 202, BillData);

            // The first cancel reaches the server and is answered 200.
            Accepted(cancel);
            Assert.Equal(1, _dll.Served($"POST /terminals/T1/invoices/{number}/cancel", "200"));
            // The same cancel again is answered 400 with code 600, as the invoice is already
            // canceled; the check is still accepted, and the invoice row is gone.
            Accepted(cancel);
            Assert.Equal(1, _dll.Served($"POST /terminals/T1/invoices/{number}/cancel", @"400 {""Code"":600"));
            Assert.DoesNotContain(DBContext.GetInvoice(), invoice => invoice.RkGuid == order.ToString());
        }

        [Fact]
        public void BillPaidByTheGuestIsPaidIntoTheOrder_WhenRk7RefusesTheWaiterIsToldAndThePaymentReversed()
        {
            var order = Guid.NewGuid();
            string number = PayBill(order, 203);

            // The messages are read under a lock on the Rk7 object; the expected text formats 250
            // with the test's current culture.
            lock (_dll.Rk7)
                Assert.Contains($"Оплачено картой по системе 'Sendy' {250d:F2} р.", _dll.Rk7.Messages);
            // Exactly one successful reversal, and it is of the whole 25000 paid by the guest.
            Assert.Equal(1, _dll.Served($"POST /terminals/T1/invoices/{number}/reversal", "200"));
            Assert.Contains(@"""Amount"":25000,", Served($"invoices/{number}/reversal"));
            Assert.DoesNotContain(DBContext.GetInvoice(), invoice => invoice.RkGuid == order.ToString());
        }

        [Fact]
        public void SaleOfAnOrderPaidOnlineIsConfirmedWithoutASecondCharge()
        {
            var order = Guid.NewGuid();
            PayBill(order, 204);
            // The " {" after "invoices" matches only invoice-creation requests with a body, not
            // the cancel or reversal paths under invoices/, so the count stays the same when no
            // new charge is made.
            int invoices = _dll.Served("POST /terminals/T1/invoices {");

            Accepted(StartedDll.Check(Sale, order, 204, BillData + StartedDll.Payments(250), StartedDll.Cards("guest")));
            Assert.Equal(invoices, _dll.Served("POST /terminals/T1/invoices {"));
        }

        [Fact]
        public void SaleWithAGuestTokenChargesTheSendyPayments()
        {
            var order = Guid.NewGuid();
            string token = SellWithToken(order, 205, StartedDll.Payments(150), out _);

            // 150 is sent as 15000. The answer has no QR and is already paid, as the server makes
            // an invoice charged by a guest token.
            Assert.Contains(@"""Amount"":15000,", Charge(token));
            Assert.Contains(@"-> 200 {""QR"":null,""Paid"":true", Charge(token));
            Assert.True(DBContext.IsInvoiceAlreadyPayed(order.ToString(), 205));
        }

        [Fact]
        public void SaleRefusals_WrongToken_CardScannedTwice_NoPdsInterface()
        {
            // A token the server never issued is refused.
            Assert.Equal("Был отсканирован неверный QR или его время истекло",
                Refusal(StartedDll.Check(Sale, Guid.NewGuid(), 206, StartedDll.Payments(150), StartedDll.Cards("never-issued"))));

            string token = _dll.GuestToken();
            // One token given on two cards is refused.
            Assert.Equal("QR был отсканирован несколько раз",
                Refusal(StartedDll.Check(Sale, Guid.NewGuid(), 206, StartedDll.Payments(150), StartedDll.Cards(token, token))));

            // With no cards at all, a sale is refused for lack of the PDS interface.
            Assert.StartsWith("Не найден интерфейс ПДС",
                Refusal(StartedDll.Check(Sale, Guid.NewGuid(), 206, StartedDll.Payments(150), StartedDll.Cards())));
        }

        [Fact]
        public void ReturnIsReversedByTheGuestTokenOrByTheOrder_NoMoreThanIsLeft()
        {
            var order = Guid.NewGuid();
            string token = SellWithToken(order, 207, StartedDll.Payments(150), out string number);

            // Worked through: the sale leaves 15000 on the invoice. This return by the token
            // reverses 10000, leaving 5000.
            Accepted(StartedDll.Check(Return, order, 207, StartedDll.Payments(100), StartedDll.Cards(token)));
            // A second 100 back, found by the order with no card or no holders, is refused as more
            // than the 5000 left.
            Assert.Equal("Невозможно провести операцию возврата на указанную сумму",
                Refusal(StartedDll.Check(Return, order, 207, StartedDll.Payments(100), StartedDll.Cards())));
            Assert.Equal("Невозможно провести операцию возврата на указанную сумму",
                Refusal(StartedDll.Check(Return, order, 207, StartedDll.Payments(100), NoCards)));
            // The rollback of 50 takes the last 5000, so a further return of 50 gets the plain
            // refusal; two reversals succeed in all.
            Accepted(StartedDll.Check(SaleRollback, order, 207, StartedDll.Payments(50), StartedDll.Cards()));
            Assert.Equal("Невозможно провести операцию возврата",
                Refusal(StartedDll.Check(Return, order, 207, StartedDll.Payments(50), StartedDll.Cards())));

            Assert.Equal(2, _dll.Served($"POST /terminals/T1/invoices/{number}/reversal", "200"));
        }

        [Fact]
        public void Rules_OnlyActivePaySystemsCount()
        {
            // Discount 48 alone, or an ordinary discount 3, gives no Sendy bill and so a null
            // output; adding discount 47 to the first makes the bill show the Sendy payment.
            string inactive = @"<CHECKLINES><LINE type=""check"" sum=""250""/></CHECKLINES><CHECKDISCOUNTS><DISCOUNT code=""48"" sum=""0""/></CHECKDISCOUNTS>";
            string none = @"<CHECKLINES><LINE type=""check"" sum=""250""/></CHECKLINES><CHECKDISCOUNTS><DISCOUNT code=""3"" sum=""10""/></CHECKDISCOUNTS>";

            foreach (string data in new[] { inactive, none })
            {
                Assert.Equal(0, CashStation.Transactions(StartedDll.Check(Bill, Guid.NewGuid(), 208, data), out string outBuf));
                Assert.Null(outBuf);
            }

            Assert.Equal(0, CashStation.Transactions(StartedDll.Check(Bill, Guid.NewGuid(), 208, inactive.Replace("</CHECKDISCOUNTS>", @"<DISCOUNT code=""47"" sum=""0""/></CHECKDISCOUNTS>")), out string both));
            Assert.Contains("Оплата Sendy", both);
        }

        [Fact]
        public void Rules_OnlyPaymentsInTheSendyCurrencyCount()
        {
            var order = Guid.NewGuid();
            // Of the two payments, only the first, 150, reaches the charge as 15000.
            string token = SellWithToken(order, 209, StartedDll.Payments(150, 100), out string number);
            Assert.Contains(@"""Amount"":15000,", Charge(token));

            // A return with 0 in the first payment sends no reversal at all.
            Accepted(StartedDll.Check(Return, order, 209, StartedDll.Payments(0, 100), StartedDll.Cards(token)));
            Assert.Equal(0, _dll.Served($"POST /terminals/T1/invoices/{number}/reversal"));
        }

        [Fact]
        public void Rules_ReversalOnTheInvoicesDay_RefundAfterIt()
        {
            var order = Guid.NewGuid();
            // Only the sale's invoice is dated a day back; the finally block resets Backdate so
            // that other tests of the collection get invoices dated now.
            _dll.Sendy.Backdate = TimeSpan.FromDays(1);
            string token;
            string number;
            try
            {
                token = SellWithToken(order, 210, StartedDll.Payments(150), out number);
            }
            finally
            {
                _dll.Sendy.Backdate = TimeSpan.Zero;
            }

            // The return still goes through the reversal request; the server records it as a
            // Refund, because the invoice's date is not today.
            Accepted(StartedDll.Check(Return, order, 210, StartedDll.Payments(150), StartedDll.Cards(token)));
            Assert.Equal(1, _dll.Served($"POST /terminals/T1/invoices/{number}/reversal", "200"));
        }
    }
}
