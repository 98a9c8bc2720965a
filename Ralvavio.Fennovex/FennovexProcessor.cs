/*
 * Implements the card-interface callbacks on top of a static SendyService and HTTP client that
 * Init builds from the terminal configuration, so every other method depends on Init having
 * succeeded. TransactionsEx deserializes the XML check and picks a handler by check mode. Each
 * handler decides from discount codes, payment codes or PDS interface holders whether the check
 * belongs to this integration, then opens a session and calls the service. Amounts go to the
 * service as integer hundredths. Failures surface as exceptions whose messages the caller turns
 * into an error response; success is always Result 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Core;
using Core.Configuration;
using Core.Sendy.Models.Responses;
using Core.Sendy.Services;
using Core.XmlInterface;
using Ralvavio.Fennovex.Models;
using Ralvavio.Fennovex.Models.Managed;
using Ralvavio.Fennovex.Models.Unmanaged;
using NLog;
using PayType = Core.Sendy.Models.Requests.PayType;

namespace Ralvavio.Fennovex
{
    public class FennovexProcessor : ManagedRalvavioFull
    {
        
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so the client built by Init is shared by the fresh processor instances created
        /// for each later call, and is disposed by Done.
        /// </summary>
        private static HttpClient Rk7XmlClient { get; set; }
      
        /// <summary>
        /// Assigned only in Init; until then every method that reads it throws a
        /// NullReferenceException.
        /// </summary>
        private static SendyService fennovexService;


        /// <summary>
        /// Reports the card with Summa at long.MaxValue and Size set to the marshalled struct size.
        /// The discount is added only when the QR stored for this card equals the configured
        /// OnlineDiscountCode as text: with code 15, a stored QR of "15" sets Discount to 15.
        /// </summary>
        public override GetCardInfoExResult GetCardInfoEx(long card, uint restaurant, uint unitNo, string inpBuf)
        {
            var cardInfo = new PCard29Info()
            {
                Summa = long.MaxValue,
                Size = (ushort) Marshal.SizeOf(typeof(PCard29Info))
            };

            string qr = Core.DB.DBContext.GetQrOrDefault(card);
            if (qr == fennovexService.Config.OnlineDiscountCode.ToString())
            {
                cardInfo.Discount = fennovexService.Config.OnlineDiscountCode;
            }
            
             return new GetCardInfoExResult()
             {
                 Info = cardInfo,
                 Result = 0
             };

        }

        #region TransactionsEx

        /// <summary>
        /// Only checks carrying an active pay-system discount are cancelled, keyed by order GUID
        /// and check number. GetAwaiter().GetResult() rethrows a service failure as its own
        /// exception type, not wrapped.
        /// </summary>
        private TransactionsExResult ProcessCancelBill(InpBufCheck inputBuffer)
        {
            PayType payType = GetOnlinePayType(inputBuffer);
            if (payType == PayType.None)
            {
                return ReturnNotFennovexResult();
            }
            
            int checknum = inputBuffer.CHECKDATA.Checknum;
            string orderGuid = inputBuffer.CHECKDATA.Orderguid.ToString();
            fennovexService.CancelInvoice(orderGuid, checknum).GetAwaiter().GetResult();
            return new TransactionsExResult()
            {
                Result = 0
            };

        }
        
        /// <summary>
        /// Walks the check discounts in order and returns the PayType of the first one whose code
        /// matches an active configured pay system. FirstOrDefault takes the first pay system with
        /// that code, so if that entry is inactive the discount is skipped even if a later entry is
        /// active. No discounts, no pay systems or no match give PayType.None.
        /// </summary>
        private PayType GetOnlinePayType(InpBufCheck inputBuffer)
        {
            PayType payType = PayType.None;

            if (inputBuffer.CHECKDATA.CHECKDISCOUNTS?.DISCOUNT != null)
            {
                foreach (DISCOUNT discount in inputBuffer.CHECKDATA.CHECKDISCOUNTS.DISCOUNT)
                {
                    TerminalConfig.PaySystem currentPaySystem =
                        fennovexService.Config.PaySystems?.FirstOrDefault(s => s.DiscountCode.ToString() == discount.Code);
                    if (currentPaySystem?.IsActive == true)
                    {
                        payType = currentPaySystem.PayType;
                        break;
                    }
                }
            }

            return payType;

        }
        
        /// <summary>
        /// Adds up check and ticket lines only; a missing CHECKDATA or CHECKLINES gives 0.
        /// </summary>
        private double GetCheckSum(InpBufCheck inputBuffer)
        {
            return inputBuffer.CHECKDATA?.CHECKLINES?.LINE
                .Where(x=>x.TypeEnum == LineType.check || x.TypeEnum==LineType.ticket)
                .Sum(x=>x.Sum) ?? 0;
        }
        
        /// <summary>
        /// Counts discounts matching any configured pay system, whether or not it is active.
        /// </summary>
        private double GetCheckDiscountSum(InpBufCheck inputBuffer)
        {
            return inputBuffer.CHECKDATA?.CHECKDISCOUNTS?.DISCOUNT
                .Where(x=>fennovexService.Config.PaySystems?.Any(s=>s.DiscountCode.ToString() == x.Code)==true)
                .Sum(x=>Convert.ToDouble(x.Sum)) ?? 0;
        }

        /// <summary>
        /// Sums only payments made in the configured Sendy currency; ProcessReturn treats a 0
        /// result as a check this integration does not own.
        /// </summary>
        private double GetCheckSumFromPayments(InpBufCheck inputBuffer)
        {
            return inputBuffer.CHECKDATA?.CHECKPAYMENTS?.PAYMENT
                .Where(x=>fennovexService.Config.SendyCurrencyCode == x.Code)
                .Sum(x=>x.Sum) ?? 0;
        }

        /// <summary>
        /// Shared answer for checks outside this integration: success with no output buffer, so the
        /// host carries on normally.
        /// </summary>
        private TransactionsExResult ReturnNotFennovexResult()
        {
            log.Warn("Order does not contains fennovex discount. Ignore...");
            return new TransactionsExResult()
            {
                Result = 0
            };
        }
        
        /// <summary>
        /// Handles the pre-bill by requesting an online payment for the check total and returning
        /// the QR it yields as printable XML.
        /// </summary>
        private TransactionsExResult ProcessBill(InpBufCheck inputBuffer)
        {
            PayType payType = GetOnlinePayType(inputBuffer);
            if (payType == PayType.None)
            {
                return ReturnNotFennovexResult();
            }
            
            int checkNum = inputBuffer.CHECKDATA.Checknum;
            string orderGuid = inputBuffer.CHECKDATA.Orderguid.ToString();
            // Taken from check and ticket lines, not from payments, since no payment exists yet at
            // bill time.
            double checkSum = GetCheckSum(inputBuffer);

            fennovexService.CreateSession(inputBuffer.Shiftnum, orderGuid).GetAwaiter().GetResult();
            log.Debug($"Bill cheksum: {checkSum}");
            
            // The total goes to OnlinePayment in hundredths; Convert.ToInt32 rounds rather than
            // truncates, so 123.45 becomes 12345 despite the inexact double product.
            string stringXml = TRResponseCreator
                .CreateQR(fennovexService.OnlinePayment(Convert.ToInt32(checkSum * 100), orderGuid, checkNum, inputBuffer.Stationcode, payType).GetAwaiter().GetResult().QR, $"Оплата {payType}")
                .OuterXml;

            // OutKind 1 with OutBuf set makes Ralvavio.TransactionsEx copy this XML into an
            // unmanaged output buffer.
            return new TransactionsExResult()
            {
                Result = 0,
                OutBuf = stringXml,
                OutKind = 1
            };
        }

        /// <summary>
        /// Reverses a sale or handles a return for the amount paid in the Sendy currency, choosing
        /// between a QR-based and an order-based reversal.
        /// </summary>
        private TransactionsExResult ProcessReturn(InpBufCheck inputBuffer)
        {
            double checkSum = GetCheckSumFromPayments(inputBuffer);
            if (checkSum == 0)
            {
                return ReturnNotFennovexResult();
            }

            INTERFACE extinfoFennovexInterface = inputBuffer.EXTINFO.INTERFACES.INTERFACE
                .FirstOrDefault(x => x.Interface == fennovexService.Config.PDSInterfaceCode);

            // The first holder card code on the PDS interface is used as the QR; a missing
            // interface or empty holder list yields null.
            string qr = extinfoFennovexInterface?.HOLDERS?.ITEM?.FirstOrDefault()?.Cardcode;

            string OrderGuid = inputBuffer.CHECKDATA.Orderguid.ToString();
            fennovexService.CreateSession(inputBuffer.Shiftnum, OrderGuid).GetAwaiter().GetResult();

            // With a QR the reversal goes by QR and amount; otherwise it is keyed by order GUID
            // and check number with the same amount in hundredths.
            if (string.IsNullOrEmpty(qr) == false)
            {
                fennovexService.ReversalByQr(qr, Convert.ToInt32(checkSum * 100)).GetAwaiter().GetResult();
            }
            else
            {
                fennovexService.Reversal(inputBuffer.CHECKDATA.Orderguid.ToString(),
                    inputBuffer.CHECKDATA.Checknum, Convert.ToInt32(checkSum * 100)).GetAwaiter().GetResult();
            }

            return new TransactionsExResult() { Result = 0 };
        }

        /// <summary>
        /// Acknowledges a payment already settled online, without calling the service.
        /// </summary>
        private TransactionsExResult ProcessOnlinePrepay(InpBufCheck inputBuffer, Guid payToken)
        {
            log.Info("Detect online prepay transaction");
            return new TransactionsExResult()
            {
                Result = 0
            };

        }

        private TransactionsExResult ProcessOnlineConfirmationPay(InpBufCheck inputBuffer)
        {
            log.Info("Detect online confirmation transaction");
            return new TransactionsExResult()
            {
                Result = 0
            };
        }

       

        /// <summary>
        /// Runs, in order: PDS interface lookup, single-scan check, prepaid-token shortcut,
        /// presence of PDS payments, already-paid shortcut, then a session plus online or offline
        /// payment. Each throw carries a cashier-facing message that Ralvavio.TransactionsEx places
        /// in the error output.
        /// </summary>
        private TransactionsExResult ProcessPay(InpBufCheck inputBuffer)
        {
            var interf = inputBuffer.EXTINFO.INTERFACES.INTERFACE
                .FirstOrDefault(x => x.Interface == fennovexService.Config.PDSInterfaceCode);
            if (interf == null)
            {
                throw new Exception( "Не найден интерфейс ПДС или QR не был отсканирован. Обратитесь к администратору.");
            }
            
            // An empty holder list also fails here, with the same message.
            if (interf.HOLDERS.ITEM.Count !=1)
            {
                throw new Exception( "QR был отсканирован несколько раз");
            }

            string payTokenString = interf.HOLDERS.ITEM.First().Cardcode;
            // A card code that parses as a GUID and matches a processed invoice's PayToken means
            // the order was paid online in advance.
            if (Guid.TryParse(payTokenString, out Guid payToken)&&fennovexService.ProcessedInvoices.Any(x=>x.PayToken == payToken))
            {
                return ProcessOnlinePrepay(inputBuffer, payToken);
            }

            var checkPayments =
                inputBuffer.CHECKDATA.CHECKPAYMENTS.PAYMENT.Where(x => x.Interface == fennovexService.Config.PDSInterfaceCode.ToString()).ToList();
            // No payment on the PDS interface means there is nothing to charge, so the check
            // passes through.
            if (checkPayments.Any() == false)
            {
                return new TransactionsExResult()
                {
                    Result = 0
                };
            }
            
            
            /*
             * Using inpbuf because it contains discount sum - real sum that need to pay
             */
            int checkSum = Convert.ToInt32(GetCheckSumFromPayments(inputBuffer) * 100);
            // A non-None result routes the charge to OnlinePayment; otherwise the scanned card
            // code is sent as the offline pay token.
            PayType onlinePayType = GetOnlinePayType(inputBuffer);
            string orderGuid = inputBuffer.CHECKDATA.Orderguid.ToString();
            int checkNum = inputBuffer.CHECKDATA.Checknum;

            if (onlinePayType != PayType.None)
            {
                log.Info($"Detect {onlinePayType} online payment");
                // A second pass over an already paid online invoice only confirms and does not
                // charge again.
                if (Core.DB.DBContext.IsInvoiceAlreadyPayed(orderGuid, checkNum))
                {
                    return ProcessOnlineConfirmationPay(inputBuffer);
                }
            }

            try
            {
                // Wait wraps any failure in AggregateException, which the catch below unpacks.
                fennovexService.CreateSession(inputBuffer.Shiftnum, orderGuid).Wait();
                if (onlinePayType != PayType.None)
                {
                    fennovexService.OnlinePayment(checkSum, orderGuid, checkNum, inputBuffer.Stationcode, onlinePayType).Wait();
                }
                else
                {
                    fennovexService.OfflinePayment(checkSum, payTokenString, orderGuid, checkNum, inputBuffer.Stationcode).Wait();
                }

            }
            catch (AggregateException ex)
            {
                // Compares exact runtime types, so derived exception types fall through to the
                // generic branch.
                if (ex.InnerExceptions.Any(x=>x.GetType()==typeof(TaskCanceledException)))
                {
                    throw new Exception("Таймаут операции превышен");
                }
                var fennovexEx = ex.InnerExceptions.Where(x=>x.GetType()==typeof(SendyException)).Cast<SendyException>().FirstOrDefault();

                if (fennovexEx!=null )
                {
                    // The invalid-QR service code becomes a message telling the cashier the QR is
                    // wrong or expired.
                    if (fennovexEx.Code == (int)SendyErrors.InvalidQrError)
                    {
                        throw new Exception( "Был отсканирован неверный QR или его время истекло");
                    }
                    // Other service errors are rethrown as their original SendyException.
                    throw fennovexEx;
                }
                // Any remaining failure is reduced to a message by ExcHelper.GetLowestMessage.
                throw new Exception(ExcHelper.GetLowestMessage(ex));
            }
           

            return new TransactionsExResult() { Result = 0 };
        }

        /// <summary>
        /// Dispatches on check mode: sale and return rollback charge; bill issues a QR; sale
        /// rollback and return reverse; bill cancellation cancels the invoice; any other mode
        /// succeeds without action.
        /// </summary>
        public override TransactionsExResult TransactionsEx(List<RKTransactInfoEx> transactions, string inpBuf)
        {
            InpBufCheck inputBuffer = JALREREN.XmlSerializator.XmlSerializator.Deserialize<InpBufCheck>(inpBuf);

            log.Debug($"chmode: {inputBuffer.ChModeEnum}/{(int)inputBuffer.ChModeEnum}");
            switch (inputBuffer.ChModeEnum)
            {
                
                case ChMode.XMLchmodeSale:
                case ChMode.XMLchmodeReturnRollback:
                {
                    return ProcessPay(inputBuffer);
                }
                case ChMode.XMLchmodeOrderBill:
                {
                    
                    return ProcessBill(inputBuffer);
                }
                case ChMode.XMLchmodeSaleRollback:
                case ChMode.XMLchmodeReturn:
                {
                    return ProcessReturn(inputBuffer);
                }
                
                case ChMode.XMLchmodeCancelBill:
                {
                    
                    return ProcessCancelBill(inputBuffer);
                }
                default:
                {
                    return new TransactionsExResult()
                    {
                        Result = 0
                    };
                }
            }

        }
        #endregion

        /// <summary>
        /// Maps the email to a card id through the database and reports it as both Account and
        /// CardId; any failure is logged and returned as Result 1.
        /// </summary>
        public override FindEmailResult FindEmail(string email)
        {
            log.Debug("FindEmail " + email);
            try
            {
                int cardId = Core.DB.DBContext.AddCardMap(email);

                return new FindEmailResult
                {
                    Account = (uint)cardId,
                    CardId = cardId,
                    Result = 0
                };
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return new FindEmailResult()
                {
                    Result = 1
                };
            }
        }

        /// <summary>
        /// Being async void, it returns to Ralvavio.Init at the first await, before terminal
        /// activation finishes. Every failure is only logged, so later steps are skipped.
        /// </summary>
        public override async void Init()
        {
           
            
            log.Debug("Init");

            try
            {
                TerminalConfig config = TerminalConfig.LoadConfig();
                Core.DB.DBContext.CreateDatabase();
                // The base address comes from the configured XML interface IP and port over HTTPS,
                // with basic credentials from Rk7Api.GetAuthHeader attached to every request.
                Rk7XmlClient = new HttpClient()
                {
                    BaseAddress = new Uri($"https://{config.XmlInterfaceIp}:{config.XmlInterfacePort}"),
                    DefaultRequestHeaders =
                    {
                        Authorization = Rk7Api.GetAuthHeader(config.XmlInterfaceUser, config.XmlInterfacePassword)
                    }
                };
                fennovexService = new SendyService(Rk7XmlClient, config);
                // StartReportHosting logs its own failures, so terminal activation still runs when
                // report hosting cannot start.
                StartReportHosting(config.ReportPort);
                await fennovexService.ActivateTerminal();
                // Processing and license loading start without being awaited, so Init finishes
                // before either completes.
                fennovexService.StartProcessingAsync();
                fennovexService.LoadLicenseInfoAsync();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

        }
        
        
        /// <summary>
        /// Create reports hosting instance
        /// </summary>
        /// <param name="reportPort"></param>
        private void StartReportHosting(int reportPort)
        {
            try
            {
                // Starts the Nancy host on the configured port; Done stops it.
                Core.Nancy.NancyHelper.StartNancyHosting(reportPort);
                log.Info("ReportHosting started");
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }    
        }
        
       
        /// <summary>
        /// Disposes the shared client and stops report hosting; fennovexService itself is left
        /// assigned.
        /// </summary>
        public override void Done()
        {
            Rk7XmlClient?.Dispose();
            Core.Nancy.NancyHelper.StopNancyHosting();
        }
    }
}
