/*
 * Adds an account, a card id and a name to ExtDllMethodResult.
 */
namespace Ralvavio.Fennovex.Models.Managed
{
    public class FindEmailResult : ExtDllMethodResult
    {
        public uint Account { get; set; }
        public long CardId { get; set; }
        public string Name { get; set; }
    }
}
