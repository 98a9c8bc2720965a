/*
 * Talks to the Rk7 server on localhost through Rk7Api, and to the Sendy.db SQLite file directly.
 * The licence test writes dealer credentials into LicenseSettings and restarts the dll to trigger
 * the licence request. It then checks that the refusal saved no licence and left SeqNumber alone,
 * and deletes the row afterwards. The reference tests read the currency list and check how a wrong
 * password and an unknown reference are reported.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Core.Configuration;
using Core.XmlInterface;
using JALREREN.Rk7.Xml.QueryCreator;
using Xunit;
using Dll = Ralvavio.Fennovex.Ralvavio;

namespace Ralvavio.Fennovex.Tests
{
    [Collection("dll")]
    public class Rk7Tests
    {
        /// <summary>
        /// An item of a reference as Rk7Api reads it: XmlSerializer fills Code and Name from the
        /// item's attributes of the same names.
        /// </summary>
        public class Currency
        {
            [XmlAttribute]
            public int Code { get; set; }

            [XmlAttribute]
            public string Name { get; set; }
        }

        private readonly StartedDll _dll;

        public Rk7Tests(StartedDll dll)
        {
            _dll = dll;
        }

        private static Rk7Api Api(string password)
        {
            // Each call builds its own client, authenticated as user rk7 with the given password,
            // so a test can use a wrong one.
            return new Rk7Api(new HttpClient
            {
                BaseAddress = new Uri($"https://localhost:{StartedDll.Rk7Port}"),
                DefaultRequestHeaders = { Authorization = Rk7Api.GetAuthHeader("rk7", password) }
            });
        }

        private static object Sql(string command)
        {
            using (var db = new SQLiteConnection("Data Source=Sendy.db"))
            {
                db.Open();
                // ExecuteScalar gives the first column of the first row: null when there are no
                // rows, DBNull when that value is NULL.
                return new SQLiteCommand(command, db).ExecuteScalar();
            }
        }

        [Fact]
        public void LicenceLoadingAsksForTheLicenceOfTheRestaurantCodeFromRk7_TheRefusalSavesNothing()
        {
            int seqNumber = TerminalConfig.LoadConfig().SeqNumber;
            Sql("INSERT INTO LicenseSettings (User, Password) VALUES ('dealer', 'secret')");
            try
            {
                // The restart makes the dll read the new LicenseSettings row and ask for the
                // licence.
                Dll.Done();
                Dll.Init();
                StartedDll.WaitUntil(() =>
                {
                    lock (_dll.LicenseLog)
                        return _dll.LicenseLog.ToString().Contains("GET /licenses?anchor=RestCode%3A199990001&app=");
                });
                // Gives the answer to the logged request time to be handled, so that the asserts
                // below see its outcome and not an earlier state.
                Thread.Sleep(500);

                Assert.IsType<DBNull>(Sql("SELECT LicenseId FROM LicenseSettings"));
                Assert.Equal(seqNumber, TerminalConfig.LoadConfig().SeqNumber);
            }
            finally
            {
                // Removes the credentials so that later restarts of the dll in this collection ask
                // for no licence.
                Sql("DELETE FROM LicenseSettings");
            }
        }

        [Fact]
        public async Task GetRefDataReturnsTheItemsOfTheReference()
        {
            var query = XmlQueryCreator.GetRefData(RefNames.CURRENCIES, true);

            List<Currency> items = await Api("rk7").GetRefData<Currency>(query);
            // The currencies come in the server's order, and GetRefDataFirst takes the first of
            // them.
            Assert.Equal(new[] { "1 Рубли", "29 Sendy" }, items.Select(item => item.Code + " " + item.Name));
            Assert.Equal("Рубли", (await Api("rk7").GetRefDataFirst<Currency>(query)).Name);
        }

        [Fact]
        public async Task RefDataRefusals_AWrongPasswordIsAnAuthError_AnUnknownReferenceCarriesRk7sText()
        {
            var wrongPassword = await Assert.ThrowsAsync<Rk7ApiException>(() => Api("wrong").GetRefData<Currency>(XmlQueryCreator.GetRefData(RefNames.CURRENCIES, true)));
            // A wrong password gives RkErrors.Auth, while an unknown reference gives
            // RkErrors.Other carrying the server's own text.
            Assert.Equal(RkErrors.Auth, wrongPassword.Error);

            var unknown = await Assert.ThrowsAsync<Rk7ApiException>(() => Api("rk7").GetRefData<Currency>(XmlQueryCreator.GetRefData(RefNames.ALIASES, true)));
            Assert.Equal(RkErrors.Other, unknown.Error);
            Assert.Equal("Справочник ALIASES не найден", unknown.Message);
        }
    }
}
