using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Core.Configuration;
using Ralvavio.Fennovex.Models.Unmanaged;
using Xunit;
using Dll = Ralvavio.Fennovex.Ralvavio;

namespace Ralvavio.Fennovex.Tests
{
    /// <summary>
    /// Calls the DLL the way the cash station does, through unmanaged buffers.
    /// </summary>
    public static class CashStation
    {
        public static int FindEmail(string text, out FindEmailInfo info)
        {
            IntPtr textBuf = Marshal.StringToHGlobalAnsi(text);
            IntPtr infoBuf = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FindEmailInfo)));
            try
            {
                int result = Dll.FindEmail(textBuf, infoBuf);
                info = (FindEmailInfo)Marshal.PtrToStructure(infoBuf, typeof(FindEmailInfo));
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(textBuf);
                Marshal.FreeHGlobal(infoBuf);
            }
        }

        public static int GetCardInfo(long card, out PCard29Info info)
        {
            IntPtr infoBuf = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PCard29Info)));
            try
            {
                IntPtr outBuf = IntPtr.Zero;
                uint outLen = 0;
                ushort outKind = 0;
                int result = Dll.GetCardInfoEx(card, 1, 1, infoBuf, IntPtr.Zero, 0, 0, ref outBuf, ref outLen, ref outKind);
                info = (PCard29Info)Marshal.PtrToStructure(infoBuf, typeof(PCard29Info));
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(infoBuf);
            }
        }

        /// <summary>
        /// TransactionsEx with the check as InpBuf and one transaction; outBuf is null when the DLL gives none.
        /// </summary>
        public static int Transactions(string check, out string outBuf)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(check);
            IntPtr inpBuf = Marshal.AllocHGlobal(bytes.Length);
            IntPtr transaction = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RKTransactInfoEx)));
            IntPtr list = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                Marshal.Copy(bytes, 0, inpBuf, bytes.Length);
                Marshal.StructureToPtr(new RKTransactInfoEx { Size = (ushort)Marshal.SizeOf(typeof(RKTransactInfoEx)), Card = 1 }, transaction, false);
                Marshal.WriteIntPtr(list, transaction);
                IntPtr outPtr = IntPtr.Zero;
                uint outLen = 0;
                ushort outKind = 0;
                int result = Dll.TransactionsEx(1, list, inpBuf, (uint)bytes.Length, 2, ref outPtr, ref outLen, ref outKind);
                outBuf = null;
                if (outPtr != IntPtr.Zero)
                {
                    byte[] output = new byte[outLen];
                    Marshal.Copy(outPtr, output, 0, output.Length);
                    outBuf = Encoding.UTF8.GetString(output);
                }
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(inpBuf);
                Marshal.FreeHGlobal(transaction);
                Marshal.FreeHGlobal(list);
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Starts the DLL once, in a folder of its own, with the tests' settings file; no payment service answers.
    /// </summary>
    public class StartedDll
    {
        public const ushort OnlineDiscountCode = 47;

        public StartedDll()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fennovex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            TerminalConfig.SaveConfig(new TerminalConfig
            {
                Number = "T1",
                Code = "1111",
                OnlineDiscountCode = OnlineDiscountCode,
                SendyUrl = $"http://localhost:{CashStation.FreePort()}/",
                XmlInterfaceIp = "localhost",
                XmlInterfacePort = CashStation.FreePort(),
                ReportPort = CashStation.FreePort()
            });
            Dll.Init();
        }
    }

    [CollectionDefinition("dll")]
    public class DllCollection : ICollectionFixture<StartedDll>
    {
    }
}
