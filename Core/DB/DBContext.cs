/*
 * Keeps the connector's state in a local SQLite file through Dapper. Each method opens its own
 * connection for one statement batch, so no connection or transaction spans two calls.
 * CreateDatabase makes the six tables and must run before the rest; IF NOT EXISTS lets it run
 * again without harm. Terminal holds one row with Id 1, CardMap maps text to integer card numbers,
 * and invoice rows are addressed by RkGuid, SendyId and SendyNumber together, with enums stored as
 * integers.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Core.DB.Models;
using Core.License;
using Dapper;

namespace Core.DB;

/// <summary>
/// Хранилище состояния в SQLite.
/// </summary>
public static class DBContext
{
    /// <summary>
    /// A relative path, so the file lies in the process's current directory; SQLite creates it on
    /// first open if it is missing.
    /// </summary>
    private const string ConnectionString = "Data Source=Sendy.db";

    /// <summary>
    /// Shared by GetInvoice and InsertInvoice so both use the same columns in the same order; Id
    /// and PayToken are left out, so an insert leaves PayToken null until UpdateInvoiceStatus sets
    /// it.
    /// </summary>
    private const string InvoiceColumns = "Date, RkGuid, SendyId, SendyNumber, Summ, Status, QR, PayType, Station, GuestToken";

    private static SQLiteConnection Connect() => new SQLiteConnection(ConnectionString);

    public static void CreateDatabase()
    {
        using var db = Connect();
        db.Execute(@"
CREATE TABLE IF NOT EXISTS CardMap (Id INTEGER PRIMARY KEY AUTOINCREMENT, Qr TEXT NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS Terminal (Id INTEGER PRIMARY KEY, Number TEXT, QR TEXT, Session INTEGER, State INTEGER, LastInvoiceNumber INTEGER);
CREATE TABLE IF NOT EXISTS Session (Id INTEGER PRIMARY KEY AUTOINCREMENT, Date TEXT, RkGuid TEXT, SendyId INTEGER);
CREATE TABLE IF NOT EXISTS Invoice (Id INTEGER PRIMARY KEY AUTOINCREMENT, Date DATETIME, RkGuid TEXT, SendyId INTEGER, SendyNumber INTEGER,
    Summ INTEGER, Status INTEGER, QR TEXT, PayType INTEGER, Station INTEGER, GuestToken TEXT, PayToken TEXT);
CREATE TABLE IF NOT EXISTS LicenseSettings (User TEXT, Password TEXT, LicenseId TEXT);
CREATE TABLE IF NOT EXISTS WaitersSettings (Id TEXT);");
    }

    #region Card map

    /// <summary>
    /// Сохраняет текст (email или код) и возвращает номер его карты.
    /// </summary>
    public static int AddCardMap(string qr)
    {
        using var db = Connect();
        // The UNIQUE constraint on Qr makes INSERT OR IGNORE skip text already stored, and the
        // SELECT then finds the existing row, so one text always maps to one card number: the
        // first new text gets 1, storing it again still returns 1, and the next new text gets 2.
        return db.ExecuteScalar<int>("INSERT OR IGNORE INTO CardMap (Qr) VALUES (@qr); SELECT Id FROM CardMap WHERE Qr = @qr;", new { qr });
    }

    public static string GetQrOrDefault(long card)
    {
        using var db = Connect();
        return db.QueryFirstOrDefault<string>("SELECT Qr FROM CardMap WHERE Id = @card", new { card });
    }

    #endregion

    #region Terminal and sessions

    public static Terminal LoadTerminalInfo()
    {
        using var db = Connect();
        // Null until SaveTerminalInfo has stored the row.
        return db.QueryFirstOrDefault<Terminal>("SELECT Number, QR, Session, State, LastInvoiceNumber FROM Terminal WHERE Id = 1");
    }

    public static void SaveTerminalInfo(Terminal terminal)
    {
        using var db = Connect();
        // INSERT OR REPLACE on the fixed Id 1 overwrites the single row instead of adding one.
        db.Execute("INSERT OR REPLACE INTO Terminal (Id, Number, QR, Session, State, LastInvoiceNumber) VALUES (1, @Number, @QR, @Session, @State, @LastInvoiceNumber)", terminal);
    }

    public static Session GetSession(string rkGuid)
    {
        using var db = Connect();
        // Nothing makes RkGuid unique, so after two inserts for one guid the row returned is
        // whichever SQLite yields first; null when there is none.
        return db.QueryFirstOrDefault<Session>("SELECT Date, RkGuid, SendyId FROM Session WHERE RkGuid = @rkGuid", new { rkGuid });
    }

    public static void InsertSession(Session session)
    {
        using var db = Connect();
        db.Execute("INSERT INTO Session (Date, RkGuid, SendyId) VALUES (@Date, @RkGuid, @SendyId)", session);
    }

    #endregion

    #region Invoices

    /// <summary>
    /// Онлайн-счета, ожидающие оплаты.
    /// </summary>
    public static List<Invoice> GetInvoice()
    {
        using var db = Connect();
        // Enum values are passed as integers to match how they are stored; ORDER BY Id returns the
        // oldest unpaid online invoice first.
        return db.Query<Invoice>($"SELECT {InvoiceColumns} FROM Invoice WHERE PayType = @online AND Status = @notPaid ORDER BY Id",
            new { online = (int)InvoicePayType.online, notPaid = (int)InvoiceStatus.NotPaid }).ToList();
    }

    /// <summary>
    /// Номер последнего счёта заказа в платёжном сервисе.
    /// </summary>
    public static long? GetInvoiceNumber(string guid, long sendyId)
    {
        using var db = Connect();
        // The nullable type makes a missing row come back as null rather than 0; the newest row by
        // Id wins when an order has several invoices.
        return db.QueryFirstOrDefault<long?>("SELECT SendyNumber FROM Invoice WHERE RkGuid = @guid AND SendyId = @sendyId ORDER BY Id DESC LIMIT 1", new { guid, sendyId });
    }

    /// <summary>
    /// Номер счёта, оплаченного этим токеном гостя или токеном оплаты.
    /// </summary>
    public static long? GetInvoiceNumberByQr(string qr)
    {
        using var db = Connect();
        // Matches the text against either token column, but only among paid invoices.
        return db.QueryFirstOrDefault<long?>("SELECT SendyNumber FROM Invoice WHERE (GuestToken = @qr OR PayToken = @qr) AND Status = @paid ORDER BY Id DESC LIMIT 1",
            new { qr, paid = (int)InvoiceStatus.Paid });
    }

    public static bool IsInvoiceAlreadyPayed(string guid, long sendyId)
    {
        using var db = Connect();
        return db.ExecuteScalar<bool>("SELECT EXISTS (SELECT 1 FROM Invoice WHERE RkGuid = @guid AND SendyId = @sendyId AND Status = @paid)",
            new { guid, sendyId, paid = (int)InvoiceStatus.Paid });
    }

    public static void InsertInvoice(Invoice invoice)
    {
        using var db = Connect();
        db.Execute($"INSERT INTO Invoice ({InvoiceColumns}) VALUES (@Date, @RkGuid, @SendyId, @SendyNumber, @Summ, @Status, @QR, @PayType, @Station, @GuestToken)", invoice);
    }

    public static void UpdateInvoice(string guid, long sendyId, long number, InvoiceStatus status)
    {
        using var db = Connect();
        // If no row matches all three keys, nothing changes and no error is raised.
        db.Execute("UPDATE Invoice SET Status = @status WHERE RkGuid = @guid AND SendyId = @sendyId AND SendyNumber = @number",
            new { guid, sendyId, number, status = (int)status });
    }

    /// <summary>
    /// Отмечает счёт оплаченным в RK7 и сохраняет его токен оплаты.
    /// </summary>
    public static void UpdateInvoiceStatus(string guid, long sendyId, long number, string payToken)
    {
        using var db = Connect();
        // Unlike UpdateInvoice, this always sets Paid and also stores the token that
        // GetInvoiceNumberByQr searches.
        db.Execute("UPDATE Invoice SET Status = @paid, PayToken = @payToken WHERE RkGuid = @guid AND SendyId = @sendyId AND SendyNumber = @number",
            new { guid, sendyId, number, payToken, paid = (int)InvoiceStatus.Paid });
    }

    public static void DeleteInvoice(string guid, long sendyId, long number)
    {
        using var db = Connect();
        db.Execute("DELETE FROM Invoice WHERE RkGuid = @guid AND SendyId = @sendyId AND SendyNumber = @number", new { guid, sendyId, number });
    }

    #endregion

    #region Settings

    public static LicenseSettings GetLicenseSettings()
    {
        using var db = Connect();
        return db.QueryFirstOrDefault<LicenseSettings>("SELECT User, Password FROM LicenseSettings");
    }

    public static void SaveLicenseInfo(LicenseInfo info)
    {
        using var db = Connect();
        // No WHERE clause, so every row gets the id, and an empty table stores nothing; a null
        // info writes NULL.
        db.Execute("UPDATE LicenseSettings SET LicenseId = @Id", new { info?.Id });
    }

    public static WaitersSettings GetWaitersSettings()
    {
        using var db = Connect();
        return db.QueryFirstOrDefault<WaitersSettings>("SELECT Id FROM WaitersSettings");
    }

    #endregion
}
