using Core.DB;
using Core.DB.Models;
using Xunit;
using Dll = Ralvavio.Fennovex.Ralvavio;

namespace Ralvavio.Fennovex.Tests
{
    /// <summary>
    /// Tests in this collection share one started DLL, so request counts add up across them.
    /// </summary>
    [Collection("dll")]
    public class StartTests
    {
        private readonly StartedDll _dll;

        public StartTests(StartedDll dll)
        {
            _dll = dll;
        }

        [Fact]
        public void StartRegistersTheTerminal_ASecondStartReadsItsSettings()
        {
            Terminal terminal = DBContext.LoadTerminalInfo();
            Assert.Equal(StartedDll.TerminalNumber, terminal.Number);
            Assert.Equal("SENDY-T1-", terminal.QR);
            Assert.Equal(TerminalState.Active, terminal.TerminalState);
            Assert.Equal(1, _dll.Served("POST /terminals/T1/registration"));
            Assert.Equal(1, _dll.Served(@"POST /terminals/T1/registration {""Code"":""1111"",""SerialNumber"":""123456""}"));

            // The trailing space keeps registration requests out of this count.
            int settingsRead = _dll.Served("GET /terminals/T1 ");
            Dll.Done();
            Dll.Init();
            // A higher count shows that the restarted DLL has read its settings.
            StartedDll.WaitUntil(() => _dll.Served("GET /terminals/T1 ") > settingsRead);

            // Still one, so the restart reused the stored registration.
            Assert.Equal(1, _dll.Served("POST /terminals/T1/registration"));
            Assert.Equal(TerminalState.Active, DBContext.LoadTerminalInfo().TerminalState);
        }
    }
}
