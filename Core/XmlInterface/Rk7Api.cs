using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using AutoMapper;
using Core.XmlInterface.Models;
using JALREREN.XmlSerializator;
using NLog;
using JALREREN.Rk7.Xml.QueryCreator;

namespace Core.XmlInterface
{
  /// <summary>
  /// Класс управляет подключением к Rkeeper посредством транспортного интерфейса.
  /// </summary>
  public class Rk7Api
  {
    private readonly HttpClient _httpClient;
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private bool _logVerbose;

    /// <summary>
    /// Возвращает AuthenticationHeaderValue по имени пользователя и паролю.
    /// </summary>
    /// <param name="userName">Имя пользователя.</param>
    /// <param name="password">Пароль.</param>
    public static AuthenticationHeaderValue GetAuthHeader(string userName, string password)
    {
      // Basic scheme is base64 of UTF-8 "user:password"; for example, user "a" and password "b"
      // give "YTpi".
      return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
    }
    
    
    /// <summary>
    /// Создает экземпляр класса обертки Rk7Api для упрощенного доступа к XML-интерфейсу транспортного сервера.
    /// </summary>
    /// <param name="cli">Клиент HTTP с настройками подключения.</param>
    public Rk7Api(HttpClient cli)
    {
      _httpClient = cli;
      // Checked once per instance against the working directory; creating the file later needs a
      // new Rk7Api to take effect.
      _logVerbose = File.Exists("LogVerboseForRk7ApiEnabled.txt");
    }


    /// <summary>
    /// Асинхронно отправляет запрос на сервер и получает ответ в виде строки.
    /// </summary>
    /// <param name="postedData">XML с данными запроса к транспортному интерфейсу.</param>
    /// <returns>Ответ от транспортного сервера в виде строки XML.</returns>
    async Task<string> GetResponseBodyInXmlStringFromServer(XmlDocument postedData)
    {
      // The request URI below is relative, so it cannot be resolved without BaseAddress.
      if (_httpClient == null || _httpClient.BaseAddress == null)
      {
        throw new Exception("Не задан адрес для HTTP-клиента.");
      }

      // Resolved against BaseAddress by URI rules: without a trailing "/" its last path segment is
      // replaced.
      using (var request = new HttpRequestMessage(HttpMethod.Post, "xmlinterface.xml"))
      {
        var xmlToPost = postedData.OuterXml;
        
        //Пишем что запостили.
        request.Content = new StringContent(postedData.OuterXml, Encoding.UTF8);
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/xml");
        
        _logger.Debug("TRANSPORT REQUEST" + Environment.NewLine + RemoveXmlCredentials(xmlToPost));

        //Отправляем и получаем ответ.
        HttpResponseMessage responseMess;

        try
        {
          responseMess = await _httpClient.SendAsync(request);
        }
        catch (TaskCanceledException)
        {
          // HttpClient reports its timeout as TaskCanceledException, so a timeout is reported as a
          // connection error.
          throw new Rk7ApiException(RkErrors.Connect, "Не удалось наладить связь с транспортным сервером Jalreren9188");
        }
        catch (Exception ex)
        {
          throw new Rk7ApiException(RkErrors.Connect, ExcHelper.GetLowestMessage(ex));
        }

        // Only 401 is mapped here; other statuses fall through and their body is parsed like a
        // normal result.
        if (responseMess.StatusCode == HttpStatusCode.Unauthorized)
        {
          throw new Rk7ApiException(RkErrors.Auth, "Связь с транспортным сервером Jalreren9188 установлена. Пользователь не авторизован.");
        }

        string result = await responseMess.Content.ReadAsStringAsync();

        _logger.Debug("TRANSPORT RESPONSE" + Environment.NewLine + RemoveXmlCredentials(result));

        return result;
      }
    }

    /// <summary>
    /// Удаляет из XML-строки реквизиты лицензии.
    /// </summary>
    /// <param name="xml">XML-строка.</param>
    /// <returns>Очищенная от реквизитов лицензии XML-строка.</returns>
    string RemoveXmlCredentials(string xml)
    {
      // When the flag file was present at construction, logs keep the full XML, license data
      // included.
      if (_logVerbose)
      {
        return xml;
      }
      
      // Any parse failure falls back to the unmodified text, so logging cannot fail the request.
      try
      {
        // Parsing is attempted only when the text contains login="; otherwise it is returned
        // unchanged.
        if (xml.Contains("login=\""))
        {
          XElement doc = XElement.Parse(xml);
          doc.Descendants("LicensePart").Remove();
          // XElement.ToString re-indents, so the logged text differs in layout from what was sent.
          return doc.ToString();
        }
        else
        {
          return xml;
        }
      }
      catch { return xml; }
    }

    /// <summary>
    /// Получает данные из транспортного интерфейса и отображает в виде объекта указанного типа.
    /// </summary>
    /// <typeparam name="T">Тип объекта для результата запроса.</typeparam>
    /// <param name="xml">XML документ с данными запроса к интерфейсу.</param>
    public async Task<T> GetDataFromXmlInterface<T>(XmlDocument xml) where T : RK7QueryResultBase
    {
      string response = await GetResponseBodyInXmlStringFromServer(xml);
      T result;
      try
      {
        // Any deserialization error, an empty body included, becomes ParseResponse, and the
        // original exception is dropped.
        result = JALREREN.XmlSerializator.XmlSerializator.Deserialize<T>(response);
      }
      catch
      {
        throw new Rk7ApiException(RkErrors.ParseResponse, "Неверный формат ответа");
      }

      // Only ErrorText decides failure here; Status is not checked.
      if (!String.IsNullOrEmpty(result.ErrorText))
      {
        throw new Rk7ApiException(RkErrors.Other, result.ErrorText);
      }
      return result;
    }
    
    /// <summary>
    /// Возвращает асинхронно список справочника указанного типа, полученный с сервера посредством транспортного интерфейса.
    /// </summary>
    /// <param name="xml">XML-документ запроса к интерфейсу.</param>
    public async Task<List<T>> GetRefData<T>(XmlDocument xml)
    {
      RK7QueryResultRef<T> result = await GetDataFromXmlInterface<RK7QueryResultRef<T>>(xml);

      // A response without RK7Reference makes this line throw NullReferenceException.
      return result.RK7Reference.Items;
    }

    /// <summary>
    /// Возвращает асинхронно первую запись справочника указанного типа, полученного по транспортному интерфейсу.
    /// </summary>
    /// <typeparam name="T">Тип справочника.</typeparam>
    /// <param name="xml">XML-документ запроса к интерфейсу.</param>
    /// <returns>Первая запись справочника запрошенного типа.</returns>
    public async Task<T> GetRefDataFirst<T>(XmlDocument xml)
    {
      // First throws InvalidOperationException when the list is empty.
      return (await GetRefData<T>(xml)).First();
    }
  }
}
