/*
 * Base result carrying the integer code returned to the host.
 */
namespace Ralvavio.Fennovex.Models.Managed
{
    public class ExtDllMethodResult
    {
        public int Result { get; set; }
    }
}
