/*
 * Row shapes that Dapper fills by column name from DBContext queries.
 */
namespace Core.DB.Models;

public class Terminal
{
    public string Number { get; set; }
    public string QR { get; set; }
    public int Session { get; set; }
    public int State { get; set; }
    /// <summary>
    /// Derived on each read from the stored integer, without checking that the value names a
    /// defined state.
    /// </summary>
    public TerminalState TerminalState => (TerminalState)State;
    public long? LastInvoiceNumber { get; set; }
}

public class Session
{
    public string Date { get; set; }
    public string RkGuid { get; set; }
    public int SendyId { get; set; }
}

public class LicenseSettings
{
    public string User { get; set; }
    public string Password { get; set; }
}

public class WaitersSettings
{
    public string Id { get; set; }
}
