/*
 * Runs a payment terminal against SendyApi: it activates the terminal, loads its settings, creates
 * online and offline invoices, polls open invoices until they settle, and reverses payments. The
 * constructor loads Terminal and ProcessedInvoices from DBContext, and they stay in memory as a
 * cache. ProcessedInvoices is shared by OnlinePayment, CancelInvoice and the polling loop under
 * _processedInvoicesLock. Invoice numbers come from Config.ChequeNumber, so Config must be set
 * first. When the loop finds a paid invoice, ConfirmInvoice posts the payment through Rk7Api using
 * _securityKey and Config.SeqNumber, which LoadLicenseInfoAsync supplies. If that post fails, the
 * payment is reversed.
 */
using AutoMapper;
using Core.Configuration;
using Core.DB;
using Core.DB.Models;
using Core.License;
using Core.Mapper;
using Core.Sendy.Models.Requests;
using Core.Sendy.Models.Responses;
using Core.XmlInterface;
using Core.XmlInterface.Models;
using Dapper;
using NLog;
using SendyClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using JALREREN.Rk7.Xml.QueryCreator;

namespace Core.Sendy.Services
{
    public class SendyService
    {
        #region Network

        #region private

        /// <summary>
        /// Client passed to every Rk7Api created here; it may be null when the constructor's
        /// default argument is used.
        /// </summary>
        private readonly HttpClient _http;
        private SendyApi _request;
        private IMapper _mapper;

        #endregion private

        #endregion Network

        #region Services

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion Services

        #region Local Propeties

        /// <summary>
        /// Filled from MidSystemInfo.RestCode by LoadLicenseInfoAsync and passed into the license
        /// and pay queries; it stays null until that call succeeds.
        /// </summary>
        private string _securityKey;
        /// <summary>
        /// Server error codes that mean an invoice is finished: CheckInvoicesStatus then marks the
        /// invoice Canceled, and CancelInvoice drops it from the cache and stores it as Canceled.
        /// </summary>
        private readonly HashSet<int> _notProcessedErrors = new HashSet<int>
        {
            (int)SendyErrors.InvoiceCanceledGuest,
            (int)SendyErrors.InvoiceCanceledTerminal,
            (int)SendyErrors.InvoiceTimeout,
            (int)SendyErrors.PaySystemError,
            (int)SendyErrors.InvoiceNotFound,
            (int)SendyErrors.InvoiceAlreadyCanceled,
            (int)SendyErrors.InvalidQrError,
            (int)SendyErrors.InternalError,
        };

        #region Cache

        private Terminal _terminal;
        /// <summary>
        /// Invoices still waiting for a final status: loaded at construction, appended by
        /// OnlinePayment, pruned by CheckInvoicesStatus and CancelInvoice.
        /// </summary>
        private List<Invoice> _processedInvoices;

        public Terminal Terminal
        {
            get
            {
                return _terminal;
            }
            private set
            {
                _terminal = value;
            }
        }

        public List<Invoice> ProcessedInvoices
        {
            get
            {
                return _processedInvoices;
            }
            private set
            {
                _processedInvoices = value;
            }
        }

        #endregion Cache

        /// <summary>
        /// Guards only the invoice cache; number generation uses the separate lock below, so the
        /// two never block each other.
        /// </summary>
        private readonly object _processedInvoicesLock = new object();
        private readonly object _invoiceNumberLock = new object();
        private TerminalConfig _rkConfig;

        public TerminalConfig Config
        {
            get => _rkConfig;
            set => _rkConfig = value;
        }

        /// <summary>
        /// Pause between license lookups in the endless loop of LoadLicenseInfoAsync.
        /// </summary>
        private readonly TimeSpan LICENSE_RETRY_INTERVAL = TimeSpan.FromMinutes(60);

        #endregion Local Propeties

        #region Life cycle

        /// <summary>
        /// Both arguments may be null. With a null config, every member that reads Config
        /// (numbering, invoice lifetime, poll interval) throws until Config is assigned, while
        /// RequestTimeout falls back to its default.
        /// </summary>
        public SendyService(HttpClient rk7Cli = null, TerminalConfig config = null)
        {
            _http = rk7Cli;
            _rkConfig = config;
            _request = new SendyApi();
            ConfigureMapper();
            Terminal = DBContext.LoadTerminalInfo();
            ProcessedInvoices = DBContext.GetInvoice();
        }

        /// <summary>
        /// Returns early when there are no license settings or when no RestCode comes back.
        /// Otherwise it never completes: it repeats the license lookup every LICENSE_RETRY_INTERVAL
        /// and saves each result. The sequence number is fetched once, on the first lookup that
        /// yields a license Id.
        /// </summary>
        public async Task LoadLicenseInfoAsync()
        {
            var licenseSettings = DBContext.GetLicenseSettings();
            if (licenseSettings == null)
                return;

            var xmlApi = new Rk7Api(_http);
            MidSystemInfo midInfo = null;

            try
            { 
                // A failure here is only logged; midInfo stays null, so the key check below ends
                // the method.
                var response = await xmlApi.GetDataFromXmlInterface<RK7QueryResult<MidSystemInfo>>(XmlQueryCreator.AnyCmd("GetMidInfo"));

                midInfo = response?.AnyData;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            _securityKey = midInfo?.RestCode;

            var seqNumberRequired = true;

            if (_securityKey == null)
                return;

            LicenseService licenceService = new LicenseService(licenseSettings.User, licenseSettings.Password, _securityKey);

            while (true)
            {
                try
                {
                    var licenseInfo = await licenceService.GetLicenseIdByAnchor();
                    DBContext.SaveLicenseInfo(licenseInfo);

                    if (!string.IsNullOrEmpty(licenseInfo?.Id) && seqNumberRequired)
                    {
                        int seqNumber = -1;

                        try
                        {
                            var seqResponse = await xmlApi.GetDataFromXmlInterface<RK7QueryResult<LicenseInfo>>(QueryCreatorExt.GetXMLLicenseInstanceSeqNumber(licenseInfo, _securityKey));
                            // A null response gives -1. Any exception, including a null AnyData,
                            // is logged and also leaves -1.
                            seqNumber = seqResponse?.AnyData.LicenseInstance.SeqNumber ?? -1;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                        finally
                        {
                            // Runs even when the query failed, so SeqNumber can be stored as -1;
                            // ConfirmInvoice would then send 0. Clearing the flag keeps the query
                            // from repeating on later passes.
                            Config.SeqNumber = seqNumber;
                            TerminalConfig.SaveConfig(Config);
                            seqNumberRequired = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                // Applied after both successful and failed lookups.
                await Task.Delay(LICENSE_RETRY_INTERVAL);
            }
        }


        #endregion Life cycle

        #region Support methods

        private void ConfigureMapper()
        {
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile(typeof(MapProfile)));
            _mapper = mapper.CreateMapper();
        }

        /// <summary>
        /// Only CreateSession calls this guard; the other Terminal users throw a null reference
        /// exception instead.
        /// </summary>
        private void CheckTerminalState()
        {
            if (Terminal == null)
                throw new Exception("Терминал не инициализирован");
        }

        /// <summary>
        /// Increments and saves the counter inside the lock so concurrent payments get distinct
        /// numbers. For example, ChequeNumber 41 returns 42 and persists 42. The number stays used
        /// even if the request that follows fails.
        /// </summary>
        private long GenerateInvoiceNumber()
        {
            lock (_invoiceNumberLock)
            {
                Config.ChequeNumber += 1;

                TerminalConfig.SaveConfig(Config);

                return Config.ChequeNumber;
            }
        }

        /// <summary>
        /// Uses 20 when no value comes from _rkConfig, as when it is null.
        /// </summary>
        private int RequestTimeout => _rkConfig?.Timeout ?? 20;

        /// <summary>
        /// Fetches settings through the activation call, maps them into a new Terminal, marks it
        /// Active and stores it. On TerminalAlreadyActivated with a Terminal already cached, the
        /// cached one is marked Active instead; every other error propagates.
        /// </summary>
        private async Task RegisterTerminal(string number, string code, string serialNumber)
        {
            try
            {
                var terminalSettings = await _request.GetSettings(number, code, serialNumber, RequestTimeout);
                Terminal = _mapper.Map<Terminal>(terminalSettings);
                Terminal.State = (int)TerminalState.Active;

                DBContext.SaveTerminalInfo(Terminal);
            }
            catch (SendyException ex)
            {
                if (ex.Code == (int)SendyErrors.TerminalAlreadyActivated && Terminal != null)
                {
                    Terminal.State = (int)TerminalState.Active;
                    DBContext.SaveTerminalInfo(Terminal);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion Support methods

        #region Commands

        /// <summary>
        /// Appends the number to the terminal's QR prefix: prefix "abc" and 15 give "abc15". Throws
        /// if Terminal is null.
        /// </summary>
        public string GetQR(int invoiceNumber)
        {
            return string.Format("{0}{1}", Terminal.QR, invoiceNumber);
        }

        /// <summary>
        /// First tries a plain settings load, absorbing only the NeedActivation error. Registration
        /// then runs if that error occurred or if the cached Terminal is not Active.
        /// </summary>
        public async Task ActivateTerminal()
        {
            try
            {
                var unauthorized = false;

                try
                {
                    await GetSettings(_rkConfig.Number);
                }
                catch (SendyException ex)
                {
                    if (ex.Code == (int)SendyErrors.NeedActivation)
                    {
                        unauthorized = true;
                    }
                    else
                    {
                        throw;
                    }
                }

                // A null Terminal compares as not Active, so a terminal with no cached data is
                // always registered.
                if (unauthorized || Terminal?.TerminalState != TerminalState.Active)
                {
                    await RegisterTerminal(_rkConfig.Number, _rkConfig.Code, _rkConfig.TerminalSerialNumber);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Works on a reversed copy, so the most recently added invoices are checked first and the
        /// cache can change safely during the awaits.
        /// </summary>
        public async Task CheckInvoicesStatus()
        {
            try
            {
                List<Invoice> invoices;
                lock (_processedInvoicesLock)
                {
                    invoices = ProcessedInvoices.Reverse<Invoice>().ToList();
                }

                foreach (var invoice in invoices)
                {
                    // Starts from the stored status, which stays unchanged unless the invoice is
                    // paid or a finishing error code arrives.
                    InvoiceStatus status = (InvoiceStatus)invoice.Status;

                    try
                    {
                        var info = await GetInvoiceInfo(invoice.SendyNumber);

                        // A fresh PayToken is made before confirming; ConfirmInvoice writes it to
                        // the XML interface and the database.
                        if (info.Paid)
                        {
                            status = InvoiceStatus.Paid;
                            invoice.PayToken = Guid.NewGuid();

                            await ConfirmInvoice(invoice);
                        }
                    }
                    catch (SendyException ex)
                    {
                        // Other Sendy error codes leave the status as it is, so the invoice is
                        // retried on the next pass. An exception that is not a SendyException ends
                        // the whole pass.
                        if (_notProcessedErrors.Contains(ex.Code))
                        {
                            status = InvoiceStatus.Canceled;
                        }
                    }

                    // Every status other than NotPaid or Processing counts as final here. A cached
                    // invoice with any other stored status, such as Created, is therefore written
                    // back and dropped on its first pass.
                    if (status != InvoiceStatus.NotPaid && status != InvoiceStatus.Processing)
                    {
                        DBContext.UpdateInvoice(invoice.RkGuid, invoice.SendyId, invoice.SendyNumber, status);
                        lock (_processedInvoicesLock)
                        {
                            ProcessedInvoices.Remove(invoice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Validates the session with the server (the result is discarded; an exception aborts the
        /// method). It then records the session number on Terminal, saves it, and inserts a session
        /// row only if none exists for rkGuid.
        /// </summary>
        public async Task CreateSession(int sessionNumber, string rkGuid)
        {
            try
            {
                CheckTerminalState();

                _ = await _request.GetSessionStatus(Terminal.Number, sessionNumber, RequestTimeout);

                Terminal.Session = sessionNumber;

                DBContext.SaveTerminalInfo(Terminal);

                var existingSession = DBContext.GetSession(rkGuid);
                if (existingSession == null)
                {
                    DBContext.InsertSession(new Core.DB.Models.Session()
                    {
                        Date = DateTime.Now.ToString(),
                        RkGuid = rkGuid,
                        SendyId = sessionNumber
                    });
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Requests the session report formatted for Printer.Plain42; throws if Terminal is null.
        /// </summary>
        public Task<SessionReport> GetReport(long sessionNumber)
        {
            return _request.GetSessionWithReport(Terminal.Number, sessionNumber, false, Printer.Plain42, RequestTimeout);
        }

        /// <summary>
        /// Caches the server settings as an Active Terminal. It raises ChequeNumber when the
        /// server's LastInvoiceNumber is higher: local 100 and server 120 become 120, so the next
        /// generated number, 121, does not collide.
        /// </summary>
        public async Task GetSettings(string number)
        {
            try
            {
                var terminalSettings = await _request.GetTerminalSettingsByNumber(number, RequestTimeout);
                Terminal = _mapper.Map<Terminal>(terminalSettings);
                Terminal.State = (int)TerminalState.Active;

                DBContext.SaveTerminalInfo(Terminal);

                if (Terminal.LastInvoiceNumber != null && Terminal.LastInvoiceNumber > Config.ChequeNumber)
                {
                    Config.ChequeNumber = Terminal.LastInvoiceNumber.Value;
                    TerminalConfig.SaveConfig(Config);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes a number, creates a QR invoice on the server with the configured lifetime, then
        /// stores it as NotPaid and caches it for the polling loop to settle. Nothing is stored if
        /// the server call fails, but the number stays used.
        /// </summary>
        public async Task<InvoiceResponse> OnlinePayment(int sum, string guid, long invoiceId, int stationCode, PayType payType = PayType.Sendy)
        {
            try
            {
                var sendyNumber = GenerateInvoiceNumber();

                var sessionId = Terminal.Session;
                var lifeTime = Config.InvoiceLifeTime;

                var response = await _request.CreateInvoice(Terminal.Number, sum, sendyNumber, sessionId, lifeTime, payType, RequestTimeout);

                var invoice = new Invoice()
                {
                    Date = DateTime.Now,
                    RkGuid = guid,
                    SendyId = invoiceId,
                    SendyNumber = sendyNumber,
                    Summ = sum,
                    Status = (int)InvoiceStatus.NotPaid,
                    QR = response.QR,
                    PayType = (int)InvoicePayType.online,
                    Station = stationCode
                };

                DBContext.InsertInvoice(invoice);

                lock (_processedInvoicesLock)
                {
                    ProcessedInvoices.Add(invoice);
                }

                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public Task<InvoiceResponse> GetInvoiceInfo(long invoiceId)
        {
            return _request.GetInvoiceInfo(Terminal.Number, invoiceId, RequestTimeout);
        }

        /// <summary>
        /// Resolves the server-side number stored for guid and sendyId; throws when no row exists.
        /// </summary>
        public async Task<InvoiceResponse> GetInvoiceInfo(string guid, long sendyId)
        {
            var invoiceNumber = DBContext.GetInvoiceNumber(guid, sendyId);

            if (!invoiceNumber.HasValue)
                throw new Exception("Счёт не найден");

            return await _request.GetInvoiceInfo(Terminal.Number, invoiceNumber.Value, RequestTimeout);
        }

        /// <summary>
        /// Inserts the invoice as Created before the guest-token request. It marks the invoice Paid
        /// on success and deletes the row on any failure before rethrowing. It is never added to
        /// ProcessedInvoices, so polling does not touch it.
        /// </summary>
        public async Task<InvoiceResponse> OfflinePayment(int sum, string token, string guid, long invoiceId, int stationCode)
        {
            try
            {
                var number = GenerateInvoiceNumber();

                var invoice = new Invoice()
                {
                    Date = DateTime.Now,
                    RkGuid = guid,
                    SendyId = invoiceId,
                    SendyNumber = number,
                    Summ = sum,
                    GuestToken = token,
                    Status = (int)InvoiceStatus.Created,
                    PayType = (int)InvoicePayType.offline,
                    Station = stationCode
                };

                DBContext.InsertInvoice(invoice);

                try
                {
                    var sessionId = Terminal.Session;

                    var response = await _request.CreateInvoiceWithGuestToken(Terminal.Number, sum, number, token, sessionId, RequestTimeout);

                    DBContext.UpdateInvoice(guid, invoiceId, number, InvoiceStatus.Paid);

                    return response;
                }
                catch (Exception ex)
                {
                    DBContext.DeleteInvoice(guid, invoiceId, number);
                    throw;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns quietly when no number is stored. InvoiceAlreadyExists or any code in
        /// _notProcessedErrors makes the invoice count as cancelled locally, both in the cache and
        /// in the database; other errors propagate.
        /// </summary>
        public async Task CancelInvoice(string guid, long sendyId)
        {
            try
            {
                var sendyInvoiceId = DBContext.GetInvoiceNumber(guid, sendyId);

                if (!sendyInvoiceId.HasValue)
                    return;

                try
                {
                    await _request.CancelInvoice(Terminal.Number, sendyInvoiceId.Value, RequestTimeout);
                }
                catch (SendyException ex)
                {
                    if (ex.Code == (int)SendyErrors.InvoiceAlreadyExists || _notProcessedErrors.Contains(ex.Code))
                    {
                        lock (_processedInvoicesLock)
                        {
                            ProcessedInvoices.RemoveAll(invoice => invoice.RkGuid == guid && invoice.SendyId == sendyId);
                        }
                        DBContext.UpdateInvoice(guid, sendyId, sendyInvoiceId.Value, InvoiceStatus.Canceled);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The reversal number is taken before the original is looked up, so it is used even when
        /// the original is missing.
        /// </summary>
        public async Task<InvoiceResponse> Reversal(string guid, long sendyId, int sum)
        {
            try
            {
                var newInvoiceNumber = GenerateInvoiceNumber();

                var invoiceId = DBContext.GetInvoiceNumber(guid, sendyId);

                return await ReversalByInvoiceNumber(sum, newInvoiceNumber, invoiceId);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The limit depends on the date. If the original invoice is dated today, Reversible
        /// applies; otherwise Refundable applies. For example, an invoice from today with
        /// Reversible 500 accepts sum 500 and rejects 600, while an older one is checked against
        /// Refundable.
        /// </summary>
        private async Task<InvoiceResponse> ReversalByInvoiceNumber(int sum, long ourInvoiceNumber, long? sendyInvoiceNumber)
        {
            if (!sendyInvoiceNumber.HasValue)
                throw new Exception("Счёт не найден");

            var reversibleInfo = await GetInvoiceInfo(sendyInvoiceNumber.Value);

            var isReversible = reversibleInfo.Date.Date == DateTime.Now.Date;
            if ((isReversible && reversibleInfo.Reversible == 0) || (!isReversible && reversibleInfo.Refundable == 0))
                throw new Exception("Невозможно провести операцию возврата");

            if ((isReversible && reversibleInfo.Reversible < sum) || (!isReversible && reversibleInfo.Refundable < sum))
                throw new Exception("Невозможно провести операцию возврата на указанную сумму");


            return await _request.ReversalInvoice(Terminal.Number, ourInvoiceNumber, sum, reversibleInfo.Date, sendyInvoiceNumber.Value, Terminal.Session, RequestTimeout);
        }

        /// <summary>
        /// Same as Reversal, but the original invoice is found by its stored QR string.
        /// </summary>
        public Task<InvoiceResponse> ReversalByQr(string qr, int sum)
        {
            var ourInvoiceNumber = GenerateInvoiceNumber();
            var sendyInvoiceNumber = DBContext.GetInvoiceNumberByQr(qr);

            return ReversalByInvoiceNumber(sum, ourInvoiceNumber, sendyInvoiceNumber);
        }

        /// <summary>
        /// Never ends. Each failed pass is logged with its message only, and the finally block
        /// waits CheckInvoiceStatusInterval seconds after every pass, failed ones included.
        /// </summary>
        private async Task ProcessInvoicesLoop()
        {
            NLog.LogManager.GetCurrentClassLogger().Info(GetType().Name + ": invoice processing started");

            while (true)
            {
                try
                {
                    await CheckInvoicesStatus();
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(GetType().Name + ": invoice status check failed: " + ex.Message);
                }
                finally
                {
                    await Task.Delay(TimeSpan.FromSeconds(Config.CheckInvoiceStatusInterval));
                }
            }
        }

        /// <summary>
        /// The returned task does not complete while the loop runs.
        /// </summary>
        public Task StartProcessingAsync()
        {
            return ProcessInvoicesLoop();
        }

        /// <summary>
        /// Posts the payment to the XML interface with SeqNumber + 1. On success it stores the pay
        /// token and advances SeqNumber. If the post fails, the waiter is told the amount and the
        /// payment is reversed in full.
        /// </summary>
        private async Task ConfirmInvoice(Invoice invoice)
        {
            var paid = false;
            var xmlApi = new Rk7Api(_http);
            int seqNumber = Config.SeqNumber + 1;

            try
            {
                var payToken = invoice.PayToken.ToString().ToUpper();

                string loginName = DBContext.GetWaitersSettings()?.Id;

                var payOperation = QueryCreatorExt.CreatePay(Guid.Parse(invoice.RkGuid), invoice.Summ, payToken, Config.SendyCurrencyCode, Config.PDSInterfaceCode, invoice.Station, Config.CashierCode, loginName, _securityKey, seqNumber);

                await xmlApi.GetDataFromXmlInterface<RK7QueryResultBase>(payOperation);
                paid = true;

                DBContext.UpdateInvoiceStatus(invoice.RkGuid, invoice.SendyId, invoice.SendyNumber, payToken);

                Config.SeqNumber = seqNumber;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            // Saved in both cases; SeqNumber is unchanged when the post failed.
            TerminalConfig.SaveConfig(Config);

            if (paid)
                return;

            // Summ is in hundredths: 12345 prints as 123.45, with the decimal separator of the
            // current culture.
            await SendMessageToWaiter(xmlApi, $"Оплачено картой по системе 'Sendy' {invoice.Summ / 100d:F2} р.");

            await Reversal(invoice.RkGuid, invoice.SendyId, invoice.Summ);
        }

        /// <summary>
        /// Every error is swallowed, so a failed message never stops the reversal that follows.
        /// </summary>
        private static async Task SendMessageToWaiter(Rk7Api api, string message)
        {
            try
            {
                var xml = QueryCreatorExt.CreateWaiterMessage(message);

                await api.GetDataFromXmlInterface<RK7QueryResultBase>(xml);
            }
            catch { }
        }

        #endregion Commands
    }
}
