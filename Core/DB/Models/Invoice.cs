/*
 * Declares invoice status, pay-type and terminal-state enumerations and an Invoice class of plain
 * get/set properties for the date, amount, identifiers, QR text and tokens.
 */
using System;

namespace Core.DB.Models;

public enum InvoicePayType
{
    offline,
    online
}

public enum InvoiceStatus
{
    Created,
    Processing,
    Paid,
    Canceled,
    NotPaid
}

public enum TerminalState
{
    None,
    Active,
    Error
}

public class Invoice
{
    public DateTime Date { get; set; }
    public string RkGuid { get; set; }
    public long SendyId { get; set; }
    public long SendyNumber { get; set; }
    public int Summ { get; set; }
    /// <summary>
    /// Held as an int, not as the InvoiceStatus type.
    /// </summary>
    public int Status { get; set; }
    public string QR { get; set; }
    public int PayType { get; set; }
    public int Station { get; set; }
    public string GuestToken { get; set; }
    public Guid PayToken { get; set; }
}
