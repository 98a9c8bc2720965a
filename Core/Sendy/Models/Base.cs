/*
 * Defines invoice kinds and Sendy error codes with explicit numbers, several matching HTTP status
 * codes such as 400, 404, 408, 409 and 500.
 */
using Core.XmlInterface.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Sendy.Models.Responses;

public enum InvoiceTypes
{
    Online,
    Offline,
    Refund,
    Reversal
}

public enum SendyErrors
{
    TerminalAlreadyActivated = 301,
    NeedActivation = 401,
    InvoiceAlreadyCanceled = 600,
    /// <summary>
    /// Both 609 and 605 denote canceled invoices.
    /// </summary>
    InvoiceCanceledTerminal = 609,
    InvoiceCanceledGuest = 605,
    InvoiceAlreadyExists = 409,
    InvoiceTimeout = 408,
    InvoiceNotFound = 404,
    PaySystemError = 701,
    InvalidQrError = 700,
    InvalidRequest = 400,
    InternalError = 500
}
