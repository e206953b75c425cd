/*
 * Extends Payee with the values that the T99Div exporter and the import converter handle as their
 * payee type. These are decimal Div amounts, one foreign-country string, and a list of per-state
 * entries.
 */
using Bratalin.NuForms.Payees;

namespace Bratalin.NuForms.Payees.T99Div
{
    public class T99DivEmployee : Payee
    {
        public decimal DivOrdinaryDividends { get; set; }
        public decimal DivQualifiedDividends { get; set; }
        public decimal DivCapitalGainDist { get; set; }
        public decimal DivUnrecapSec1250Gain { get; set; }
        public decimal DivSection1202Gain { get; set; }
        public decimal DivCollectiblesGain { get; set; }
        public decimal DivNondividendDist { get; set; }
        public decimal DivFederalWithheld { get; set; }
        public decimal DivSec199ADiv { get; set; }
        public decimal DivInvestmentExpenses { get; set; }
        public decimal DivForeignTaxPaid { get; set; }
        /// <summary>
        /// DivForeignCountry is the only text value among the Div fields; all the others are
        /// decimal.
        /// </summary>
        public string DivForeignCountry { get; set; }
        public decimal DivCashLiquidDist { get; set; }
        public decimal DivNoncashLiquidDist { get; set; }
        public decimal DivExemptInterestDividends { get; set; }
        public decimal DivSpecifiedPABInterestDividends { get; set; }
        public decimal DivSection897Dividends { get; set; }
        public decimal DivSection897Gain { get; set; }
        /// <summary>
        /// Holds any number of StateItem entries; the public setter lets callers replace the whole
        /// list.
        /// </summary>
        public StateItems StateItems { get; set; }
        public T99DivEmployee()
        {
            // The list starts empty, so entries can be added straight after construction without
            // creating it first.
            StateItems = new StateItems();
        }
    }
}
