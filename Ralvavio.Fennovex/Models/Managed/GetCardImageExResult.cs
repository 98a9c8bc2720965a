/*
 * Adds a FileName string to the ExtDllMethodResult base type.
 */
using Ralvavio.Fennovex.Models.Unmanaged;

namespace Ralvavio.Fennovex.Models.Managed
{
    public class GetCardImageExResult : ExtDllMethodResult
    {
        public string FileName { get; set; }
    }
}
