/*
 * Classifies failures as authentication, connection, response parsing, or a catch-all Other.
 */
using System.Net.Http;
using Core.DB.Models;
using Core.XmlInterface.Models;
using Dapper;
using NLog;
using JALREREN.Rk7.Xml.QueryCreator;
using Formatting = Newtonsoft.Json.Formatting;

namespace Core.XmlInterface;

public enum RkErrors
{
    Auth,
    Connect,
    ParseResponse,
    Other
}
