/*
 * Transaction result; inherits output buffer, kind and result code.
 */
namespace Ralvavio.Fennovex.Models.Managed
{
    public class TransactionsExResult : ExtDllExtResult
    {

    }

}
