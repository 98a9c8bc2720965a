/*
 * Follows InnerException links down to the last exception and returns its message; a null argument
 * throws NullReferenceException.
 */
using System;

namespace Core
{
    public static class ExcHelper
    {
        /// <summary>
        /// Возвращает сообщение самого внутреннего исключения.
        /// </summary>
        public static string GetLowestMessage(Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            return ex.Message;
        }
    }
}
