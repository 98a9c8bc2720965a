/*
 * Contract implemented by FennovexProcessor for card lookup, transactions, email search and the
 * Init/Done lifecycle, called by the static entry points.
 */
using System.Collections.Generic;
using Ralvavio.Fennovex.Models.Unmanaged;

namespace Ralvavio.Fennovex.Models.Managed
{
    public abstract class ManagedRalvavioFull
    {
        public abstract GetCardInfoExResult GetCardInfoEx(long card, uint restaurant, uint unitNo,
            string inpBuf);


        public abstract TransactionsExResult TransactionsEx(List<RKTransactInfoEx> transactions, string inpBuf);


        public abstract FindEmailResult FindEmail(string email);


        public abstract void Init();

        public abstract void Done();
    }
}
