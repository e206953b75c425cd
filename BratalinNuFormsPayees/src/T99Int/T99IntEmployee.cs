/*
 * Extends Payee with twelve decimal amounts, two strings (IntForeignCountry and IntTaxExemptBond)
 * and a StateItems list of per-state entries.
 */
namespace Bratalin.NuForms.Payees.T99Int
{
    public class T99IntEmployee : Payee
    {
        public decimal IntInterest { get; set; }

        public decimal IntEarlyWithdrawal { get; set; }

        public decimal IntInterestOnBond { get; set; }

        public decimal IntFederalWithheld { get; set; }

        public decimal IntInvestExpense { get; set; }

        public decimal IntForeignTax { get; set; }

        public string IntForeignCountry { get; set; }

        public decimal IntTaxExemptInt { get; set; }

        public decimal IntPrivActivityBondInt { get; set; }

        public decimal IntMarketDisc { get; set; }

        public decimal IntBondPremium { get; set; }

        public decimal IntBondPremiumTresObligation { get; set; }

        public decimal IntBondPremiumTaxExempt { get; set; }

        public string IntTaxExemptBond { get; set; }

        public StateItems StateItems { get; set; }

        /// <summary>
        /// Starts StateItems empty so entries can be added right after construction; the public
        /// setter can still swap in another list or null.
        /// </summary>
        public T99IntEmployee()
        {
            StateItems = new StateItems();
        }
    }
}
