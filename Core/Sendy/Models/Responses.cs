/*
 * Shapes that Json.NET fills by property name from payment-service replies, plus the exception
 * that SendyApi.Send throws for error replies.
 */
using System;
using System.Collections.Generic;

namespace Core.Sendy.Models.Responses;

public class InvoiceResponse
{
    public string QR { get; set; }
    public bool Paid { get; set; }
    public DateTime Date { get; set; }
    /// <summary>Сумма, которую ещё можно отменить в день счёта.</summary>
    public long Reversible { get; set; }
    /// <summary>Сумма, которую ещё можно вернуть после дня счёта.</summary>
    public long Refundable { get; set; }
}

public class SessionReport
{
    public int Invoices { get; set; }
    public long Amount { get; set; }
    public List<SessionReportGroup> Groups { get; set; }
}

public class SessionReportGroup
{
    public string System { get; set; }
    public string Description { get; set; }
    public int Invoices { get; set; }
    public long Amount { get; set; }
}

public class TerminalSettings
{
    public string Number { get; set; }
    public string QR { get; set; }
    /// <summary>
    /// Nullable, so a reply without the field leaves it null.
    /// </summary>
    public long? LastInvoiceNumber { get; set; }
}

public class SendyException : Exception
{
    /// <summary>Код ошибки сервиса, см. SendyErrors.</summary>
    public int Code { get; }

    public SendyException(int code, string message) : base(message)
    {
        // Holds the service's error code, or the HTTP status when the error body carries none.
        Code = code;
    }
}
