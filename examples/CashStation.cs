/*
 * Wraps three DLL calls for managed callers. Each method copies its input into AllocHGlobal
 * memory, passes the raw pointers, copies the results back into managed structs or strings, and
 * frees its own blocks in finally, so they are released even when the call throws. GetCardInfo and
 * Transactions let the DLL hand back an output buffer through ref arguments and decode it with
 * ReadOutBuf.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Ralvavio.Fennovex.Models.Unmanaged;
using Dll = Ralvavio.Fennovex.Ralvavio;

namespace Ralvavio.Fennovex.Example
{
    /// <summary>
    /// Calls the DLL the way the cash station does, through unmanaged buffers; an OutBuf is null when the DLL gives none.
    /// </summary>
    public static class CashStation
    {
        public static int FindEmail(string text, out FindEmailInfo info)
        {
            // The text goes over as a zero-terminated ANSI copy, and the struct buffer is sized by
            // the marshaled layout rather than the managed one.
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

        public static int GetCardInfo(long card, out PCard29Info info, out string outBuf)
        {
            IntPtr infoBuf = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PCard29Info)));
            try
            {
                IntPtr outPtr = IntPtr.Zero;
                uint outLen = 0;
                ushort outKind = 0;
                // outPtr, outLen and outKind are passed by ref so the DLL can set them. If outPtr
                // is still zero afterwards, there is no OutBuf. outKind is read but not returned
                // to the caller.
                int result = Dll.GetCardInfoEx(card, 1, 1, infoBuf, IntPtr.Zero, 0, 0, ref outPtr, ref outLen, ref outKind);
                info = (PCard29Info)Marshal.PtrToStructure(infoBuf, typeof(PCard29Info));
                outBuf = ReadOutBuf(outPtr, outLen);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(infoBuf);
            }
        }

        /// <summary>
        /// TransactionsEx with the check as InpBuf and one transaction.
        /// </summary>
        public static int Transactions(byte[] check, out string outBuf)
        {
            IntPtr inpBuf = Marshal.AllocHGlobal(check.Length);
            IntPtr transaction = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RKTransactInfoEx)));
            IntPtr list = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                Marshal.Copy(check, 0, inpBuf, check.Length);
                // fDeleteOld is false because the freshly allocated block holds no earlier
                // structure to destroy. Size carries the struct's own marshaled size.
                Marshal.StructureToPtr(new RKTransactInfoEx { Size = (ushort)Marshal.SizeOf(typeof(RKTransactInfoEx)), Card = 1 }, transaction, false);
                // list is a one-entry pointer array holding the transaction's address, which
                // matches the count of 1 passed first to TransactionsEx.
                Marshal.WriteIntPtr(list, transaction);
                IntPtr outPtr = IntPtr.Zero;
                uint outLen = 0;
                ushort outKind = 0;
                int result = Dll.TransactionsEx(1, list, inpBuf, (uint)check.Length, 2, ref outPtr, ref outLen, ref outKind);
                outBuf = ReadOutBuf(outPtr, outLen);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(inpBuf);
                Marshal.FreeHGlobal(transaction);
                Marshal.FreeHGlobal(list);
            }
        }

        private static string ReadOutBuf(IntPtr outPtr, uint outLen)
        {
            if (outPtr == IntPtr.Zero)
                return null;
            // Exactly outLen bytes are copied, so no terminator is needed. For example, outLen 3
            // over the bytes of abc gives "abc", and outLen 0 with a non-zero pointer gives an
            // empty string rather than null.
            byte[] output = new byte[outLen];
            Marshal.Copy(outPtr, output, 0, output.Length);
            return Encoding.UTF8.GetString(output);
        }
    }
}
