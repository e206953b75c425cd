/*
 * Extends Payee with fifteen decimal K amounts, twelve of them one per calendar month from
 * KJanTransactions to KDecTransactions, plus KNumberTransactions as a string and a StateItems
 * list.
 */
namespace Bratalin.NuForms.Payees.T99K
{
    public class T99KEmployee : Payee
    {
        public decimal KGrossPay { get; set; }

        public decimal KNoCardTransactions { get; set; }

        public string KNumberTransactions { get; set; }

        public decimal KFederalWithheld { get; set; }

        public decimal KJanTransactions { get; set; }

        public decimal KFebTransactions { get; set; }

        public decimal KMarTransactions { get; set; }

        public decimal KAprTransactions { get; set; }

        public decimal KMayTransactions { get; set; }

        public decimal KJunTransactions { get; set; }

        public decimal KJulTransactions { get; set; }

        public decimal KAugTransactions { get; set; }

        public decimal KSepTransactions { get; set; }

        public decimal KOctTransactions { get; set; }

        public decimal KNovTransactions { get; set; }

        public decimal KDecTransactions { get; set; }

        public StateItems StateItems { get; set; }

        /// <summary>
        /// Starts StateItems empty so entries can be added at once; the public setter can still
        /// replace the list.
        /// </summary>
        public T99KEmployee()
        {
            StateItems = new StateItems();
        }

    }
}
