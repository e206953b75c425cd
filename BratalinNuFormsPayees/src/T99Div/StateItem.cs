/*
 * Holds one state entry for a payee: the state code, the state id, wages, and the amount withheld.
 */
namespace Bratalin.NuForms.Payees.T99Div
{
    public class StateItem
    {
        public string StateCode { get; set; }
        public string StateId { get; set; }
        public decimal Wages { get; set; }
        public decimal Withheld { get; set; }

        /// <summary>
        /// Formats all four values, e.g. "StateCode = NY, StateId = 7, Wages = 100, Withheld = 5".
        /// </summary>
        public override string ToString()
        {
            return string.Format("StateCode = {0}, StateId = {1}, Wages = {2}, Withheld = {3}", StateCode, StateId, Wages, Withheld);
        }
    }
}
