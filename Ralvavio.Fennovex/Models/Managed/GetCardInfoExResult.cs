/*
 * Card lookup result carrying the card info structure for marshalling.
 */
using Ralvavio.Fennovex.Models.Unmanaged;

namespace Ralvavio.Fennovex.Models.Managed
{
    public class GetCardInfoExResult : ExtDllExtResult
    {
        public PCard29Info Info { get; set; }
    }

}
