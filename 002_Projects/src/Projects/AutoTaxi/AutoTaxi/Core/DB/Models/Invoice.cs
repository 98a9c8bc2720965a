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
