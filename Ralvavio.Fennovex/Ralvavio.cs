/*
 * Static entry points that take raw pointers and byte lengths from the host, decode input buffers
 * into strings and delegate to a new FennovexProcessor per call. All the processor instances share
 * its static service state. Results go back either by writing structures into caller-supplied
 * memory or through newly allocated UTF-8 output buffers. Those buffers are tracked in
 * UnmanagedPointerList: each new buffer frees all earlier ones, and Done frees the rest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Ralvavio.Fennovex.Models.Managed;
using Ralvavio.Fennovex.Models.Unmanaged;
using Ralvavio.Fennovex.Models;
using Core;
using NLog;
using LogManager = NLog.LogManager;

namespace Ralvavio.Fennovex
{
    public class Ralvavio
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    
        /// <summary>
        /// Static tracker for output buffers; its Add frees every previously tracked buffer, so a
        /// buffer stays valid only until the next output is produced.
        /// </summary>
        private static readonly UmanagedPointerList UnmanagedPointerList = new UmanagedPointerList();

        /// <summary>
        /// For returning complex structure use pointer with standart DLL function
        /// </summary>
        private static void OutBufSetString(string message, ref IntPtr OutBuf, ref uint OutLen, ref ushort OutKind, ushort NewKind)
        {
            Log.Debug("OutBuf: " + message);
            // OutLen counts bytes, not characters: a five-letter Cyrillic string gives 10, and no
            // terminating zero is appended.
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            // Allocated with AllocHGlobal and freed by UnmanagedPointerList with FreeHGlobal, so
            // the host must not release it itself.
            IntPtr pArr = Marshal.AllocHGlobal(bytes.Length);  
            Marshal.Copy(bytes,0,pArr, bytes.Length);  
            OutBuf = pArr;
            OutLen = Convert.ToUInt32(bytes.Length);
            OutKind = NewKind;
            Log.Debug($"OutLen: {OutLen}");
            Log.Debug($"NewKind: {NewKind}");
            Log.Debug($"OutKind: {OutKind}");

            //Take ownership of the pointer after successfull allocation
            try
            {
                // If registration fails, the buffer is still handed to the host but is never freed
                // by the tracker.
                UnmanagedPointerList.Add(ref pArr);
            }
            catch (Exception ex)
            {
                Log.Error("UnmanagedPointerList add: " + ex.Message);
            }
        }
        //*******************************************************************************

        private static string InpBufString(IntPtr InpBuf, uint InpLen)
        {
            // InpLen 0 returns an empty string without reading the pointer.
            string InputBuffer = String.Empty;
            if (InpLen > 0)
            {
                byte[] Buffer = new byte[InpLen];
                Marshal.Copy(InpBuf, Buffer, 0, Buffer.Length);
                InputBuffer = Encoding.UTF8.GetString(Buffer);
                
                // Data is first decoded as UTF-8; only if the text names IBM866 past its first
                // character are the raw bytes re-read as code page 866.
                if (InputBuffer.IndexOf("IBM866") > 0)
                {
                    Log.Debug("Encoding IBM866 to utf-8");

                    // Converts the original bytes from code page 866 to UTF-8 before decoding,
                    // since the first UTF-8 decode garbled non-ASCII characters.
                    InputBuffer = Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(866), Encoding.GetEncoding("utf-8"), Buffer));
                    // The declaration is rewritten so the XML deserializer does not see a code
                    // page that no longer matches the text; only this exact spelling is replaced.
                    InputBuffer = InputBuffer.Replace("encoding=\"IBM866\"?>", "encoding=\"utf-8\"?>");
                }
                
            }

            return InputBuffer;
        }

        /// <summary>
        /// Функция вызывается при инициализации библиотеки
        /// </summary>
        public static void Init()
        {
            Log.Info("Init");
            // The assembly version is logged once at startup.
            string version = typeof(Ralvavio).Assembly.GetName().Version.ToString();
            Log.Info("Version " + version);
            try
            {
                FennovexProcessor cardsProcessor = new FennovexProcessor();
                // Returns before asynchronous activation completes; the catch here sees only
                // failures raised before the processor's first await.
                cardsProcessor.Init();
            }
            catch (Exception ex)
            {
                Log.Error("Init: " + ex.Message);
            }
        }

        /// <summary>
        /// Функция вызывается при завершении работы библиотеки
        /// </summary>
        public static void Done()
        {
            Log.Info("Done");
            try
            {
                FennovexProcessor cardsProcessor = new FennovexProcessor();
                // Works on a new instance because the client and hosting it disposes are static.
                cardsProcessor.Done();
            }
            catch (Exception ex)
            {
                Log.Error("Done: " + ex.Message);
            }
            finally
            {
                // Frees every output buffer still tracked; GC.Collect follows so managed resources
                // are released before unload.
                UnmanagedPointerList?.Dispose();
                GC.Collect();
            }
        }

        /// <summary>
        /// Получить информацию по карте
        /// </summary>
        public static Int32 GetCardInfoEx(long Card, UInt32 Restaurant, UInt32 UnitNo, IntPtr Info, IntPtr InpBuf, UInt32 InpLen, UInt16 InpKind, ref IntPtr OutBuf, ref UInt32 OutLen, ref UInt16 OutKind)
        {
            Log.Info("GetCardInfoEx");
            Log.Debug($"Card = {Card}, Restaurant = {Restaurant}, UnitNo = {UnitNo}, InpKind = {InpKind}, InpLen = {InpLen}");
            
            string InputBuffer = InpBufString(InpBuf, InpLen);
            Log.Debug("InputBuffer:" + InputBuffer);

            try
            {
                FennovexProcessor cardsProcessor = new FennovexProcessor();
                GetCardInfoExResult result = cardsProcessor.GetCardInfoEx(Card, Restaurant, UnitNo, InputBuffer);
                // The fDeleteOld flag frees any structure data already at Info before writing the
                // new card info.
                Marshal.StructureToPtr(result.Info, Info, true);
                if (String.IsNullOrEmpty(result.OutBuf) == false)
                {
                    OutBufSetString(result.OutBuf, ref OutBuf, ref OutLen, ref OutKind, result.OutKind);
                }
                return result.Result;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error("GetCardInfoEx: "+ex.Message);
                // On failure the card is reported as locked with the exception message as the
                // reason, and the call still returns 0.
                Marshal.StructureToPtr(new PCard29Info()
                {
                    Locked = 1,
                    WhyLock = ex.Message
                }, Info, true);
                return 0;
            }
            
        }

        /// <summary>
        /// Процедура списания с карты
        /// </summary>
        /// <param name="Count">Количество операций</param>
        /// <param name="List">Указатель на массив RKTransactInfoEx</param>
        /// <param name="InpBuf">Указатель на буфер входных данных</param>
        /// <param name="InpLen">Размер буфера входных данных</param>
        /// <param name="InpKind">Тип буфера входных данных (1-Plain text, 2-XML)</param>
        /// <param name="OutBuf">Указатель на буфер выходных данных</param>
        /// <param name="OutLen">Размер буфера выходных данных</param>
        /// <param name="OutKind">Тип буфера выходных данных (1-Plain text, 2-XML)</param>
        /// <returns>1 - ошибка списания, 0 - списание прошло успешно</returns>
        public static Int32 TransactionsEx(UInt32 Count, IntPtr List, IntPtr InpBuf, UInt32 InpLen, UInt16 InpKind, ref IntPtr OutBuf, ref UInt32 OutLen, ref UInt16 OutKind)
        {
            Log.Info("TransactionsEx");
            Log.Info($"Count: {Count}");
            string InputBuffer = InpBufString(InpBuf, InpLen);
            Log.Debug("InputBuffer:" + InputBuffer);
            // Count pointers are copied from the host array; null entries are skipped, so
            // TransactionsList can be shorter than Count.
            IntPtr[] Ptrs = new IntPtr[Count];
            Marshal.Copy(List,Ptrs, 0, Ptrs.Length);
            List<RKTransactInfoEx> TransactionsList = new List<RKTransactInfoEx>(); 
            foreach (IntPtr Element in Ptrs)
            {
                if (Element != IntPtr.Zero)
                {
                    RKTransactInfoEx Transaction = (RKTransactInfoEx)Marshal.PtrToStructure(Element, typeof(RKTransactInfoEx));
                    TransactionsList.Add(Transaction);
                }
                
            }
            // Defaults to success; only an exception sets 1.
            int Result = 0;
            try
            {
                FennovexProcessor processor = new FennovexProcessor();
                TransactionsExResult transResult = processor.TransactionsEx(TransactionsList, InputBuffer);
                if (String.IsNullOrEmpty(transResult.OutBuf) == false)
                {
                    OutBufSetString(transResult.OutBuf, ref OutBuf, ref OutLen, ref OutKind, transResult.OutKind);
                }

                Result = transResult.Result;

            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error("TransactionsEx: " + ex.Message);
                LogManager.GetCurrentClassLogger().Error("Stack: " + ex.StackTrace);

                // Any handler exception reaches the host as an error document built from its
                // message, with OutKind 1 and Result 1.
                OutBufSetString(TRResponseCreator.CreateErrorWithModelling(ex.Message),
                    ref OutBuf, ref OutLen, ref OutKind, 1);
                Result = 1;
            }

            return Result;
        }

        /// <summary>
        /// Поиск карты по email
        /// </summary>
        /// <param name="emailBuf">Указатель на строку с email</param>
        /// <param name="findEmailInfo">Указатель на структуру FindEmailInfo для результата</param>
        /// <returns>
        /// 1 - ошибка
        /// 0 - успешно
        /// </returns>
        public static int FindEmail(IntPtr emailBuf, IntPtr findEmailInfo)
        {
            Log.Info("FindEmail");
            
            // Reads a null-terminated ANSI string from the host pointer.
            string email = Marshal.PtrToStringAnsi(emailBuf);
            Log.Debug("Email:" + email);
            try
            {
                FennovexProcessor cardsProcessor = new FennovexProcessor();
                FindEmailResult result = cardsProcessor.FindEmail(email);
                 // Size tells the host how many bytes of the structure were filled.
                 FindEmailInfo findEmail = new FindEmailInfo()
                 {
                     Account = result.Account,
                     CardID = result.CardId,
                     Name = result.Name,
                     Size = (ushort) Marshal.SizeOf(typeof(FindEmailInfo))
                 };
                 Log.Debug($"Result CardId:{findEmail.CardID}");

                 Marshal.StructureToPtr(findEmail, findEmailInfo, true);
                 return result.Result;
            }
            catch (Exception ex)
            {
                Log.Error("FindEmail:" + ex.Message);
                // On failure the FindEmailInfo structure is left unwritten.
                return 1;
            }
            
        }
    }
}
