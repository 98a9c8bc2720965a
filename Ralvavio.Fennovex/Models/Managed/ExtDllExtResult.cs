/*
 * Output model adding an optional output buffer and its kind.
 */
namespace Ralvavio.Fennovex.Models.Managed
{
    public class ExtDllExtResult : ExtDllMethodResult
    {
        public string OutBuf { get; set; }
        public ushort OutKind { get; set; }
    }
}
